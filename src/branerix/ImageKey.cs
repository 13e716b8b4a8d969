/*
 * An image-type recognition key that finds where its data file lives and registers it with the
 * native tracker. load first asks the base Key whether loading may go ahead, then picks a
 * directory. Cloud keys use the temp or key folder, depending on the path type. Local keys use a
 * user path if one was set, and otherwise a per-group folder, which on Android is first filled by
 * copying the file out of StreamingAssets. LoadKeyInPath passes the final path to the native
 * plugin and stores the returned target id.
 */
using UnityEngine;
using System;
using System.IO;

namespace branerix
{
	public class ImageKey :Key
	{
		private const string LogTag = "ImageKey   === ";
		private readonly String[]NFTDataExts= {"db"};
		private string userKeyPath=null;
		public ImageKey (String ID, bool persistentFlag = false,String group="") : 
			base (ID, KeyType.IMAGE, persistentFlag,group)
		{
		}

		public ImageKey(CloudTargetData data):base(data) {
			this.type = KeyType.IMAGE;
		}

		public override bool load (KeyPathType pathType)
		{
			bool result = false;
			// Base load refuses when a target id is already set or the plugin is not initialized,
			// and nothing is registered then.
			if (!base.load (pathType)) {
				return false;
			}
			String keypath=null;
			// For a cloud key, any path type other than CLOUD or LOCAL_CLOUD leaves keypath null,
			// and the load then fails.
			if (isCloudReco) {
				//  下载key，必须放在临时文件夹里
				if (pathType == KeyPathType.CLOUD) {
					keypath = ResourceManager.Instance().tempkeyPath;
				} else if (pathType == KeyPathType.LOCAL_CLOUD) {//解析新的keyID 必须放在key文件夹里
					keypath = ResourceManager.Instance().keyPath;
				}
			}else
			{
				if(userKeyPath!=null){
					keypath = userKeyPath;
				}else{
					if (Application.platform == RuntimePlatform.Android) {
						keypath = Path.Combine (ResourceManager.Instance().defaultAndroidKeyPath, KeyGroup);
						// Android StreamingAssets sits inside the package and can't be read as a
						// plain file path, so the file is copied into a writable folder first. If
						// the copy fails, keypath becomes null and the load fails.
						if(!unpackStreamingAssetTOCacheDir (KeyID + ".db"))
						{
							keypath=null;
						}
					} else {
						keypath = Path.Combine(ResourceManager.Instance().defaultKeyPath, KeyGroup);  
					}
				}
			}

			String cfg = "";
			if (keypath != null && !String.IsNullOrEmpty (KeyID)) {
				// Example: keypath "/keys/g1" and KeyID "k7" give cfg "/keys/g1/k7". No extension
				// is added here.
				cfg = Path.Combine (keypath, KeyID);
			}
			result = LoadKeyInPath (cfg);
			// Status becomes FREE whether or not registration succeeded.
			status = KeyStatus.FREE;
			return result;
		}

		/// <summary>
		/// Only changes status. Unlike the base class, it neither removes the native target nor
		/// resets TargetID.
		/// </summary>
		public override void unload ()
		{
			status = KeyStatus.UNLOAD;
		}

		public string UserKeyPath{
			get{return this.userKeyPath;}
			set{this.userKeyPath=value;}
		}

		public bool LoadKeyInPath(String cfg)
		{
			bool result = false;
			if (!String.IsNullOrEmpty(cfg))
			{
				// The "nft;" prefix is added before the path goes to the native plugin, which
				// returns NO_ID when it can't add the target.
				cfg = "nft;" + cfg;
				this.TargetID=HiARPlugin.hiarAddTarget (cfg);
				if (this.TargetID ==NO_ID) {
					LogUtil.LogError ("ImageKey   === load target on Error : " + cfg);
				}else { 
					result = true;
					LogUtil.Log ("ImageKey   === load target complete: " + cfg+"   TargetID====" + TargetID);
				}
			}else
			{
				LogUtil.Log("ImageKey   === no file  ");
			}
			return result;
		}

		private bool unpackStreamingAssetTOCacheDir (String keyFileName)
		{
			String androidKeyPath = Path.Combine (ResourceManager.Instance().defaultAndroidKeyPath, KeyGroup);
			String streamingAssetsPath = Path.Combine (ResourceManager.Instance().defaultKeyPath, KeyGroup);
			if (!Directory.Exists (androidKeyPath)) {
				Directory.CreateDirectory (androidKeyPath);
			}
			String androidKeyPathFile = Path.Combine (androidKeyPath, keyFileName);
			// An existing copy is reused, so a changed file in StreamingAssets is not copied
			// again.
			if(!File.Exists(androidKeyPathFile)){

				// Waits synchronously for the request, so load blocks the calling thread until the
				// read completes.
				WWW unpackWWW =new WWW(Path.Combine(streamingAssetsPath, keyFileName))  ;
				while(!unpackWWW.isDone){}
				if (!String.IsNullOrEmpty (unpackWWW.error)) {
					LogUtil.Log("unpackWWW.error"+unpackWWW.error);
					unpackWWW.Dispose();
					return false;
				} 
				File.WriteAllBytes (androidKeyPathFile, unpackWWW.bytes);
				unpackWWW.Dispose();
			}
			return true;
		}
	}
}
