using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using branerix;

/// <summary>
/// The host's part for a test: a fresh SDK state with data folders of its own, a scene with the
/// engine and a camera, and frames driven as the player loop drives them. Tests begin behind the
/// licence check: the loop never runs the engine's Start; the test calls StartAR and the engine's
/// Update itself.
/// </summary>
static class Scene
{
    public static string Root;
    public static readonly string StreamingAssets = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

    public static void Reset()
    {
        Player.Reset();
        Player.FrameRate = 200;
        foreach (Type t in new[] { typeof(BackgroundCamera), typeof(KeyManager), typeof(CloudDataManager), typeof(RecognizeManager),
            typeof(ResourceManager), typeof(GameObjectManager), typeof(HIAR.SDK.Util.LoadDataSetHelper) })
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (f.FieldType == t)
                    f.SetValue(null, null);
        Ripple.Operation.Single<Ripple.Operation.Queue>.instance().Clear();
        if (HiARPlugin.inited)
            HiARPlugin.hiarClose();
        Root = Path.Combine(Path.GetTempPath(), "hiar-test-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = Path.Combine(Root, "persistent");
        Application.temporaryCachePath = Path.Combine(Root, "cache");
        Application.platform = RuntimePlatform.WindowsPlayer;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Screen.width = 1280;
        Screen.height = 720;
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        HiAREngine.ContentRotate90 = HiAREngine.ContentFlipH = HiAREngine.ContentFlipV = false;
        HiAREngine.ISDEBUG = true;
        // No request may leave this machine: the licence endpoint is a closed local port unless a
        // test starts the cloud stand-in.
        Auth.oauthUrl = "http://127.0.0.1:9/auth";
        Auth.isinAuth = false;
        foreach (FieldInfo f in typeof(AuthResult).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            f.SetValue(null, f.Name == "oauthResult" ? "" : null);
        foreach (string name in new[] { "HIAR_STUB_CAMERA_IMAGE", "HIAR_STUB_CAMERA_BUSY", "HIAR_STUB_ALGORITHM_VERSION", "HIAR_STUB_CAMERA_ROTATION" })
            Environment.SetEnvironmentVariable(name, null);
        Environment.SetEnvironmentVariable("HIAR_STUB_SCENE", Path.Combine(Root, "scene.txt"));
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(StreamingAssets);
    }

    /// <summary>
    /// A GameObject with TargetManager and HiAREngine, and a 3D camera with HiARCamera.
    /// </summary>
    public static HiAREngine Engine(string appKey = "test-key", string secret = "test-secret")
    {
        GameObject go = new GameObject("HiAREngine");
        TargetManager targetManager = go.AddComponent<TargetManager>();
        HiAREngine engine = go.AddComponent<HiAREngine>();
        engine.enabled = false;
        typeof(HiAREngine).GetField("_hiarTargetManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, targetManager);
        engine.AppKey = appKey;
        engine.Secret = secret;
        GameObject camera = new GameObject("main camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<HiARCamera>();
        return engine;
    }

    public static void Frames(HiAREngine engine, int count)
    {
        for (int i = 0; i < count; i++)
        {
            engine.Update();
            Player.RunFrames(1);
        }
    }

    public static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    /// <summary>
    /// The engine's stand-in scene file: lines of "frameFrom frameTo target pose".
    /// </summary>
    public static void Visible(params string[] lines)
    {
        File.WriteAllLines(Environment.GetEnvironmentVariable("HIAR_STUB_SCENE"), lines);
    }

    /// <summary>
    /// A key file StreamingAssets/HiAR/group/id.db with its pattern size.
    /// </summary>
    public static string Key(string group, string id, int width = 400, int height = 300)
    {
        string dir = Path.Combine(StreamingAssets, "HiAR", group);
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, id + ".db");
        File.WriteAllText(path, width + " " + height);
        return path;
    }
}

/// <summary>
/// The cloud service stand-in, started for one test on a free port with a catalog folder.
/// </summary>
sealed class CloudService : IDisposable
{
    public readonly string Url;
    public readonly string Catalog;
    readonly Process process;

    public CloudService(string catalog)
    {
        Catalog = catalog;
        Directory.CreateDirectory(catalog);
        process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudServer.exe") + "\" 0 \"" + catalog + "\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        string line = process.StandardOutput.ReadLine();
        Url = line.Substring(line.IndexOf("http://")).TrimEnd('/');
        StreamReader output = process.StandardOutput;
        new System.Threading.Thread(() => { try { output.ReadToEnd(); } catch (Exception) { } }) { IsBackground = true }.Start();
        Auth.oauthUrl = Url + "/auth";
    }

    public void SetAuthResult(string token)
    {
        AuthResult.setResult("{\"token\":\"" + token + "\",\"apis\":{\"recognize\":{\"recognize\":\"" + Url + "/reco\",\"get_keys\":\"" + Url +
            "/keys\"},\"log\":{\"crash\":\"" + Url + "/crash\"}}}");
    }

    public void Dispose()
    {
        try { process.Kill(); } catch (InvalidOperationException) { }
        process.Dispose();
    }
}
