/*
 * Sends a camera image to the cloud recognition service and reports one CloudRecoResult through a
 * callback. cloudReco posts the image with the public auth fields and token to the URL from
 * AuthResult through the shared Ripple request queue; when the request completes, the saved
 * response is read and parseResponse turns it into an ImageKey. A key with a source ID has its
 * resources downloaded through ResourceManager, then is loaded and registered with KeyManager if
 * not already there. The callback sits in one field and is cleared after each report, so it fires
 * at most once, and a new call replaces a callback still waiting.
 */
using UnityEngine;
using System.Collections;
using Ripple.Operation;
using System.IO;
using LitJson;
using System;

namespace branerix
{
    public class CloudReco : ICloudReco
    {
        public enum CloudRecoResult
        {
            RESULT_SUCCCESS,
            RESULT_NET_ERROR,
            RESULT_PARSE_ERROR,
            RESULT_AUTH_ERROR,
            RESULT_KEY_ERROR
        }
        private System.Action<CloudRecoResult> requestComplete;
        public CloudReco()
        {
        }
        /// <summary>
        /// Missing token or URL gives RESULT_AUTH_ERROR at once; a request error gives
        /// RESULT_NET_ERROR; a failed download gives RESULT_PARSE_ERROR; no key or no source ID
        /// gives RESULT_KEY_ERROR; a finished download gives RESULT_SUCCCESS even when the key was
        /// already known or did not load.
        /// </summary>
        public void cloudReco(byte[] data, System.Action<CloudRecoResult> complete)
        {
            requestComplete = complete;
            string recoUrl = AuthResult.getRecognizeUrl();
            string token = AuthResult.getToken();
            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(recoUrl))
            {
                Hashtable hashtable = Auth.getPublicTable();
                hashtable.Add("image", new Request.Data(data, "image.jpg", "image/jpg"));
                hashtable.Add("token", token);
                Request request = new Request(recoUrl, hashtable, true, "POST");
                // Requests wait up to 60 seconds.
                request.Timeout = new System.TimeSpan(0, 0, 60);
                request.OnComplete.Add((Entry entry) =>
                {
                    Request cloudRecoResponse = (Request)entry;
                    if (cloudRecoResponse.error != null)
                    {
                        if (requestComplete != null)
                        {
                            requestComplete(CloudRecoResult.RESULT_NET_ERROR);
                            requestComplete = null;
                        }
                        LogUtil.Log("cloudReco: " + cloudRecoResponse.error);
                        return;
                    }
                    // The response body is read from the file the request saved. A body that
                    // cannot be read or parsed is reported as RESULT_PARSE_ERROR.
                    IKEY key;
                    try
                    {
                        string responseString = File.ReadAllText(cloudRecoResponse.responseFile);
                        // The file is deleted before parsing, so it is gone even when parsing then
                        // fails.
                        File.Delete(cloudRecoResponse.responseFile);
                        key = parseResponse(responseString);
                    }
                    catch (Exception e)
                    {
                        if (requestComplete != null)
                        {
                            requestComplete(CloudRecoResult.RESULT_PARSE_ERROR);
                            requestComplete = null;
                        }
                        LogUtil.Log("cloudReco: " + e.Message);
                        return;
                    }
                    if (key != null && !string.IsNullOrEmpty(key.SourceID))
                    {
                        ResourceManager.Instance().downloadKey(key.KeyID,
                                () =>
                                {
                                    // A key already held by KeyManager is not loaded again; a new
                                    // one is marked persistent, loaded from the cloud path and
                                    // added only if load succeeds.
                                    if (KeyManager.Instance().getKeyFromID(key.KeyID) == null)
                                    {
                                        key.Persistent = true;
                                        if (!KeyManager.Instance().contain(key.KeyID))
                                        {
                                            if (key.load(KeyPathType.CLOUD))
                                            {
                                                KeyManager.Instance().addKey(key);
                                            }
                                        }
                                    }
                                    if (requestComplete != null)
                                    {
                                        requestComplete(CloudRecoResult.RESULT_SUCCCESS);
                                        requestComplete = null;
                                    }

                                },
                                (Exception e) =>
                                {
                                    if (requestComplete != null)
                                    {
                                        requestComplete(CloudRecoResult.RESULT_PARSE_ERROR);
                                        requestComplete = null;
                                        LogUtil.Log("parse the key errror");
                                    }

                                },
                                (float pro) => { });
                        return;
                    }
                    else
                    {
                        if (requestComplete != null)
                        {
                            requestComplete(CloudRecoResult.RESULT_KEY_ERROR);
                            requestComplete = null;
                            LogUtil.Log("key is null");
                        }
                    }
                });
                Single<Ripple.Operation.Queue>.instance().Add(request, true);
            }
            else
            {
                if (requestComplete != null)
                {
                    requestComplete(CloudRecoResult.RESULT_AUTH_ERROR);
                    requestComplete = null;
                }
                LogUtil.Log("recoUrl is empty");
            }
        }

        /// <summary>
        /// Returns a key only when retCode reads 0; otherwise logs the server's comment and returns
        /// null, as it does for a null or empty body.
        /// </summary>
        private IKEY parseResponse(string result)
        {
            if (result != null && result != "")
            {
                JSONNode resultJson = JSON.Parse(result);
                string retCode = resultJson["retCode"].ToString();
                if (retCode != null && retCode.Equals("0"))
                {
                    // The key is built from the first instance's target_id; width, height, name
                    // and resource fields come from that same instance.
                    string keyTargetID = resultJson["instances"].AsArray[0]["material"]["target_id"].ToString();
                    IKEY key = new ImageKey(keyTargetID, true, "");
                    JSONArray jsonInstance = resultJson["instances"].AsArray;
                    if (jsonInstance.Count > 0)
                    {
                        string material = jsonInstance[0]["material"].ToString();
                        if (!string.IsNullOrEmpty(material))
                        {
                            int w = jsonInstance[0]["material"]["width"].AsInt;
                            int h = jsonInstance[0]["material"]["height"].AsInt;
                            key.Width = w;
                            key.Height = h;
                            string name = jsonInstance[0]["material"]["name"].ToString();
                            key.ImgName = name;
                        }
                        string resources = jsonInstance[0]["resources"].ToString();
                        if (!string.IsNullOrEmpty(resources))
                        {
                            JSONArray jsonInstanceResources = jsonInstance[0]["resources"].AsArray;
                            // Takes the first resource whose resource_type equals the current
                            // platform name; if none matches, SourceID is not set here, and
                            // cloudReco reports RESULT_KEY_ERROR for a null or empty one.
                            for (int i = 0, n = jsonInstanceResources.Count; i < n; i++)
                            {
                                string resourceType = jsonInstanceResources[i]["resource_type"].ToString();
                                if (HiARFileUtil.getPlatformName().Equals(resourceType))
                                {
                                    string source = jsonInstanceResources[i]["id"].ToString();
                                    string content = jsonInstanceResources[i]["resource_data"]["content"].ToString();
                                    key.SourceID = source;
                                    key.Content = content;
                                    break;
                                }
                            }
                        }
                    }

                    // Every key returned for a successful retCode is marked as cloud-recognised.
                    key.IsCloudReco = true;
                    return key;
                }
                else
                {
                    string comment = resultJson["comment"].ToString();
                    LogUtil.Log("cloud failed: " + comment);
                    return null;
                }
            }
            return null;
        }
    }

}
