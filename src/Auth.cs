/*
 * Builds the signed request bodies for this SDK's server calls, sends an authentication POST
 * through the Ripple.Operation queue, and after a successful reply uploads any cached crash log.
 * getStringArrayList gathers device, app and key values in a fixed order.
 * getSignatureValue4AuthTable and getPublicPostTable turn that list into Base64 "name=value" data
 * and add a signature computed natively by HiARPlugin. setAppKey and setAppSecret must be called
 * before any table is built, because both values go into every list and authSucceed trims them.
 * The static isinAuth flag allows only one authentication request in flight at a time.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

using Ripple.Operation;
using LitJson;
public class Auth 
{
	static private string appKey;
	static private string secret;
	static private double latitude = 0f;
	static private double longtitude = 0f;
	static private string versionName = "1.2.1";
	public static string oauthUrl = "https://auth.sdk-service.example/auth/sdk";
	/// <summary>
	/// Shared cryptographic generator; each randomString call draws its nonce bytes from it.
	/// </summary>
	static System.Security.Cryptography.RandomNumberGenerator randGen = System.Security.Cryptography.RandomNumberGenerator.Create();
	/// <summary>
	/// Seventy-two characters, with the digits appearing twice; randomString indexes it with a byte
	/// modulo 71.
	/// </summary>
	static char[] numbersAndLetters = ("0123456789abcdefghijklmnopqrstuvwxyz" + "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ").ToCharArray();
	/// <summary>
	/// Names are paired by position with the values from getStringArrayList. Both table builders
	/// stop before the final "secret" entry, so the secret is used for signing but never written
	/// into the encoded data.
	/// </summary>
	static string[] paramsName = new string[]{"appKey","timestamp","nonce","longitude","latitude","nettype","version","udid","client","appName","identifier","companyName","unityVersion","resolution","os","osVersion","deviceType","secret"};
    /// <summary>
    /// Set when authRequest queues a request and cleared at the start of its completion callback.
    /// While it is set, further authRequest calls return at once.
    /// </summary>
    public static bool isinAuth = false;

	public static void setAppKey(String key){
        appKey = key;
	}

	public static void setAppSecret(String sec){
        secret = sec;
	}

	public static Hashtable getAuthTable(){
        Hashtable ht = getSignatureValue4AuthTable (getStringArrayList());
        return ht;
	}

	public static Hashtable getPublicTable(){
        Hashtable ht = getPublicPostTable (getStringArrayList());
        return ht;
	}

    /// <summary>
    /// Carries the same encoded data and signature as getAuthTable, plus the auth token and the raw
    /// log text as separate entries beside "data".
    /// </summary>
    public static Hashtable getCrashLogTable(string appKey,string secret, string token, string log){
        Hashtable ht = getSignatureValue4AuthTable (getStringArrayList());
        ht.Add("token", token);
        ht.Add("content", log);
        return ht;
    }

	/// <summary>
	/// Order matters. The builders read key, timestamp, nonce, longitude, latitude, nettype and
	/// version from indexes 0 to 6 and the secret from the last slot. They pair every other value
	/// with paramsName by index.
	/// </summary>
	private static ArrayList getStringArrayList(){
		ArrayList ls = new ArrayList ();
        ls.Add(appKey);
        ls.Add(GetTimeStamp(false));//timestamp
        ls.Add(randomString(8));//nonce
        ls.Add(longtitude);
		ls.Add(latitude);
		// NetworkReachability has three values, so exactly one nettype string is added here and
		// the later indexes stay aligned with paramsName.
		if (Application.internetReachability == NetworkReachability.NotReachable)
            ls.Add("nonet");
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            ls.Add("wifi");
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            ls.Add("3g");
		ls.Add(versionName);
		ls.Add(SystemInfo.deviceUniqueIdentifier); 
		// A null text field becomes an empty string before escaping. EscapeUriString turns
		// characters such as spaces into percent escapes.
		ls.Add(Uri.EscapeUriString(Application.companyName ?? ""));
		string escapeProductName = Uri.EscapeUriString(Application.productName ?? "");
		ls.Add(escapeProductName);
		ls.Add(Application.bundleIdentifier ?? "");
		string escapeCompanyName = Uri.EscapeUriString(Application.companyName ?? "");
		ls.Add(escapeCompanyName);
		ls.Add(Application.unityVersion ?? "");
		ls.Add(Screen.width.ToString() + "x" + Screen.height.ToString());
        string escapePlatform = Uri.EscapeUriString(Application.platform + "");
        ls.Add(escapePlatform);
		string escapeSystemInfo = Uri.EscapeUriString(SystemInfo.operatingSystem ?? "");
		ls.Add(escapeSystemInfo);
		string escapeModel = Uri.EscapeUriString(SystemInfo.deviceModel ?? "");
		ls.Add(escapeModel);
		ls.Add(secret);
		return ls;
	}

	public static Hashtable getSignatureValue4AuthTable(ArrayList ls){
        Hashtable ht = new Hashtable();
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < paramsName.Length - 1; i++) {
			sb.Append(paramsName[i]+"="+ls[i]+"&");
		}
        // The casts need strings at indexes 0, 1, 2, 5 and 6. Longitude and latitude are stored as
        // doubles, so they go through ToString.
        string key = (string)ls[0];
        string secret = (string)ls[ls.Count - 1];
        string timestamp = (string)ls[1];
        string nonce = (string)ls[2];
        string longitude = ls[3].ToString();
        string latitude = ls[4].ToString();
        string nettype = (string)ls[5];
        string version = (string)ls[6];
        // HiARPlugin returns the text "unknown" when native signing fails, and that text is then
        // sent as the signature.
        string signature = HiARPlugin.hiarAuthEncryption(key,secret,timestamp, nonce, longitude,latitude,nettype,version);

        // build signature
		sb.Append("signature="+signature+"&");
        // base64
        string signatureTableUrl = sb.ToString();
        // Drops the trailing '&', so "a=1&signature=s&" becomes "a=1&signature=s", then encodes it
        // with the platform default encoding before Base64.
        byte[] dataArray = Encoding.Default.GetBytes(signatureTableUrl.Substring(0,signatureTableUrl.Length-1));
        ht.Add("data", System.Convert.ToBase64String(dataArray));
        return ht;
	}

	/// <summary>
	/// Unlike the auth table, the signature here comes from hiarRequestEncryption and is returned
	/// as its own "signature" entry, outside the encoded data.
	/// </summary>
	public static Hashtable getPublicPostTable(ArrayList ls){
        Hashtable ht = new Hashtable();
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < paramsName.Length - 1; i++) {
			sb.Append(paramsName[i]+"="+ls[i]+"&");
		}
        // build signature
        string key = (string)ls[0];
        string secret = (string)ls[ls.Count - 1];
        string timestamp = (string)ls[1];
        string nonce = (string)ls[2];
        string longitude = ls[3].ToString();
        string latitude = ls[4].ToString();
        string nettype = (string)ls[5];
        string version = (string)ls[6];
        string signature = HiARPlugin.hiarRequestEncryption(key,secret,timestamp, nonce, longitude,latitude,nettype,version,"",0,"");
        ht.Add ("signature", signature);
        string publicPostTableUrl = sb.ToString();
        byte[] dataArray = Encoding.Default.GetBytes(publicPostTableUrl.Substring(0,publicPostTableUrl.Length-1));
        ht.Add ("data", System.Convert.ToBase64String (dataArray));
        return ht;
	}

	/// <summary>
	/// Returns "-1" for lengths below 1. Otherwise each random byte picks one character; for
	/// example, byte 200 gives 200 % 71 = 58, which is 'M'.
	/// </summary>
	private static string randomString(int length)  
	{  
		if (length < 1)  
		    return "-1";
		
		char[] randBuffer = new char[length];
		byte[] randBytes = new byte[length];
		randGen.GetBytes(randBytes);
            for (int i = 0; i < randBuffer.Length; i++) {
            	randBuffer [i] = numbersAndLetters [randBytes [i] % 71];
			}
			return new string (randBuffer);   
	} 


	/// <summary>
	/// Returns milliseconds since the Unix epoch when bflag is false and seconds when it is true.
	/// Convert.ToInt64 rounds to the nearest unit, so 2.6 seconds gives "3".
	/// </summary>
	public static string GetTimeStamp(bool bflag)  
	{  
			 TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);  
			 string ret = string.Empty;  
			 if (bflag)  
					 ret = Convert.ToInt64(ts.TotalSeconds).ToString();  
			 else  
					 ret = Convert.ToInt64(ts.TotalMilliseconds).ToString();  
				return ret;  
	} 

    /// <summary>
    /// Uploads crashlog.txt from the temporary cache folder if it exists. It throws if the key or
    /// secret is still null, because both are trimmed.
    /// </summary>
    static public void authSucceed()
    {
        string crashPath = Application.temporaryCachePath;
        string crashFile = "crashlog.txt";
        if (File.Exists(Path.Combine(crashPath, crashFile)))
        {
            uploadCrashLog(Path.Combine(crashPath, crashFile), appKey.Trim(), secret.Trim());
        }
    }
        
    /// <summary>
    /// Receives the raw response body when the server answers with a retCode other than "0". It is
    /// not called on transport errors.
    /// </summary>
    public static System.Action<string> authFailed = null;
    public static void setAuthFailed(System.Action<string> action)
    {
        authFailed = action;
    }

    public static void authRequest()
    {
        if (isinAuth) return;
        isinAuth = true;
        Request authReq = new Request(Auth.oauthUrl, Auth.getAuthTable(), true, "POST");
        // Gives the POST of getAuthTable to oauthUrl a 30-second timeout; the reply is handled in
        // the delegate below.
        authReq.Timeout = new System.TimeSpan(0, 0, 30);
        authReq.OnComplete.Add(delegate (Entry entry)
            {
                // Cleared before anything else, so a later authRequest can start whether this one
                // failed or succeeded.
                isinAuth = false;
                Request authReq1 = (Request)entry;
                if (authReq1.error != null)
                {
                    LogUtil.Log("Request error :" + authReq1.error);
                    // 当鉴权失败的时候不进行重试，避免对服务器产生不必要的冲击
                }
                else
                {
                    // The reply body arrives in a file, which is read and then deleted before
                    // parsing.
                    string authRes = File.ReadAllText(authReq1.responseFile);
                    File.Delete(authReq1.responseFile);
                    JSONNode jd = JSON.Parse(authRes);
                    string retCode = jd["retCode"].ToString();
                    // Only a retCode of "0" counts as success; any other value goes to authFailed.
                    if (retCode == null || !"0".Equals(retCode))
                    {
                        if (authFailed != null) authFailed(authRes);
                    }
                    else
                    {
                        // The result is stored before authSucceed runs, because uploadCrashLog
                        // reads the token and the crash URL from branerix.AuthResult.
                        branerix.AuthResult.setResult(authRes);
                        Auth.authSucceed();
                    }
                    LogUtil.Log("Request success");
                }
            });

        Single<Ripple.Operation.Queue>.instance().Add(authReq, true);
    }

    /// <summary>
    /// Sends the whole crash file, with the current token, to the crash URL from the last auth
    /// result. The file is deleted only after a reply without error.
    /// </summary>
    public static void uploadCrashLog(string crashFile, string AppKey, string Secret)
    {
        string data = File.ReadAllText(crashFile);
        LogUtil.Log("crashInfo: " + data);
        string token = branerix.AuthResult.getToken();
        string crashUrl = branerix.AuthResult.getCrashUrl();
        Request crashReq = new Request(crashUrl, Auth.getCrashLogTable(AppKey, Secret, token, data), true, "POST");
        crashReq.OnComplete.Add(delegate (Entry entry)
            {
                Request crashReq1 = (Request)entry;
                if (crashReq1.error != null)
                {
                    LogUtil.Log("uploadCrashLog: " + crashReq1.error);
                }
                else
                {
                    string crashRes = File.ReadAllText(crashReq1.responseFile);
                    File.Delete(crashReq1.responseFile);
                    LogUtil.Log("uploadCrashLog: " + crashRes);
                    // An uploaded log is not sent again on the next success.
                    File.Delete(crashFile);
                }
            });

        Single<Ripple.Operation.Queue>.instance().Add(crashReq, true);
    }

}
