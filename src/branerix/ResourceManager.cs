/*
 * Lazily created singleton that builds storage folders from Unity's persistent, streaming-assets
 * and temporary-cache paths. It downloads, unpacks and deletes key databases and asset bundles.
 * downloadKey posts an authenticated request built from AuthResult's key URL and token.
 * downloadBundle fetches a content URL with no parameters. Both place their request on the shared
 * Ripple queue and, on completion, copy the response to a .zip, decompress it and delete the zip
 * before calling success. The remove and clear methods delete single files or whole folders only
 * when they exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ripple.Operation;
namespace branerix
{

	public class ResourceManager : IResourceManager {

		private static ResourceManager resourceInstance = null;

		public string resourceFolder;
		public string tempkeyPath;
		public string keyPath;
		public string defaultKeyPath;
		public string defaultAndroidKeyPath;
		public string assetBundlePath;
		public string dataPath;

		/// <summary>
		/// Built on the first call; every later call returns the same object, so the folder paths
		/// are fixed for the life of the process.
		/// </summary>
		public static ResourceManager Instance()
		{
			if (resourceInstance == null)
			{
				resourceInstance = new ResourceManager();
			}
			return resourceInstance;
		}

		private ResourceManager()
		{
			// Downloaded key databases go to tempkeyPath (Data_Temp), not keyPath; removeKey and
			// clearKeySet also work only on that folder.
			resourceFolder = Application.persistentDataPath;

			tempkeyPath = Path.Combine (resourceFolder, "Data_Temp");
			keyPath = Path.Combine (resourceFolder, "Data");
			defaultKeyPath = Path.Combine (Application.streamingAssetsPath, "HiAR");
			defaultAndroidKeyPath = Path.Combine (Application.temporaryCachePath,"HiAR");
			assetBundlePath = Path.Combine (resourceFolder, "AssetBundles");
			dataPath = Path.Combine (resourceFolder, "Key");
		}

		public void downloadKey(string keyID,Action success,Action<Exception> fail,Action<float> progress)
		{

			if (!Directory.Exists (tempkeyPath)) {
				Directory.CreateDirectory (tempkeyPath);
			}

			string temp_file = Path.Combine (tempkeyPath,keyID + ".zip");
			string db_file = Path.Combine (tempkeyPath,keyID + ".db");

			// A cached .db file short-circuits the download: success is called at once and
			// synchronously, and no request is made.
			if (!File.Exists (db_file)) {

				string url = AuthResult.getKeyUrl ();

				if (!string.IsNullOrEmpty (url)) {
					// Hashtable.Add throws if the table returned by getPublicTable already holds
					// any of these keys.
					Hashtable table = Auth.getPublicTable ();
					table.Add ("type", "files");
					table.Add ("files", keyID);
					table.Add ("retType", "package" );
					// getToken can return null before authorization has finished, and may start
					// it; the request is still sent with a null token.
					string token = AuthResult.getToken();
					table.Add ("token", token);
					Request request =new Request (url,table,true,"POST");
                    request.Timeout = new System.TimeSpan(0, 0, 60);
					request.OnComplete.Add((Entry item) => {
						Request entry = (Request)item;
						// On success the response file is copied to keyID.zip and then removed,
						// and the zip is decompressed to keyID.db, the same file checked above.
						// success runs only after the zip is deleted.
						if(entry.error != null){
							fail(entry.error);
						}else{

							HiARFileUtil.saveByte(File.ReadAllBytes(entry.responseFile), temp_file);
							File.Delete(entry.responseFile);
							LogUtil.Log("getKey success");

							HiARFileUtil.DecompressFile(temp_file,db_file);
							HiARFileUtil.deleteFile(temp_file);

							success();

						}

					});
					Single<Ripple.Operation.Queue>.instance().Add(request,true);
				}else{

					// A missing key URL fails synchronously, before anything is queued.
					fail(new Exception("url is null or empty"));
				}

			} else {

				success();
			}
		}

		public void removeKey(string targetID)
		{
			if (Directory.Exists (tempkeyPath)) {

				string key_file = Path.Combine (tempkeyPath,targetID + ".db");
				if (File.Exists (key_file)) {
					File.Delete (key_file);
				}
			}
		}

		public void clearKeySet() {
			if (Directory.Exists (tempkeyPath)) {
				// Recursive delete removes every cached key; the next downloadKey recreates the
				// folder and downloads again.
				Directory.Delete (tempkeyPath, true);
			}
		}

		public void downloadBundle(string keyID,string content,Action success,Action<Exception> fail,Action<float> progress) {

			// An empty content URL returns without calling success or fail, so the caller gets no
			// callback at all.
			if (!string.IsNullOrEmpty (content)) {

				if (!Directory.Exists (assetBundlePath)) {
					Directory.CreateDirectory (assetBundlePath);
				}
				// The request uses the content URL with no parameters and a 300-second timeout,
				// against 60 seconds for key downloads.
				Ripple.Operation.Request request = new Ripple.Operation.Request (content,(Hashtable)null);
				request.Timeout = new System.TimeSpan(0, 0, 300); 

				request.OnComplete.Add ((Ripple.Operation.Entry item) => {
					Ripple.Operation.Request entry = (Ripple.Operation.Request)item;
					if(entry.error != null){
						fail(entry.error);
					}else{
						string temp_file = Path.Combine(assetBundlePath,keyID + ".zip");

						HiARFileUtil.saveByte(File.ReadAllBytes(entry.responseFile), temp_file);
						File.Delete(entry.responseFile);

						// The output is named keyID.unity3d, which is the file that removeBundle
						// looks for.
						HiARFileUtil.DecompressFile(temp_file,Path.Combine(assetBundlePath,keyID  + ".unity3d"));
						HiARFileUtil.deleteFile(temp_file);

						success();
					}
				});

				request.OnProgress.Add((Ripple.Operation.Entry entry, float pro) => {
					LogUtil.Log(""+pro);

					// progress is invoked directly, so callers must pass a non-null delegate here.
					progress(pro);
				});

				Single<Ripple.Operation.Queue>.instance().Add(request,false);
			}
		}

		public void removeBundle(string targetID) {
			if (Directory.Exists (assetBundlePath)) {
				string bundle_file = Path.Combine (assetBundlePath,targetID + ".unity3d");
				if (File.Exists (bundle_file)) {
					File.Delete (bundle_file);
				}
			}
		}

		public void clearBundleSet() {
			if (Directory.Exists (assetBundlePath)) {
				Directory.Delete (assetBundlePath, true);
			}
		}
	}
}
