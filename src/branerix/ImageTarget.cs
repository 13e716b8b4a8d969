/*
 * An image target that builds its recognition key on first use, computes the scale between native
 * tracker units and its pixel width, and loads an asset bundle for the content shown on it.
 * downloadBundleFromHiAR downloads the bundle when the file is missing and the key has content,
 * then sets a flag. Update, called each frame, sees that flag and loads the bundle there. A bundle
 * that is already present loads at once. Check waits through OnStatusChange until loading
 * finishes, then calls ConfigCloudObject.
 */
using System;
using UnityEngine;
using System.IO;

namespace branerix {
	public class ImageTarget:Target {
		// def nft groupIndex
		public const int DefaultNFTDataIndex = 0;
		public string imageName;

		// image target width
		public float imgWidth;

		// image target height
		public float imgHeight ;

		private float currentNFTScale = 1f;
		/// <summary>
		/// Option id passed, together with currentNFTScale, to the native plugin when the pixel
		/// ratio is first computed.
		/// </summary>
		private int option= 7;
		private int patternID=0;//pattern index in nft data.if has
		public int nftDataGroupIndex = DefaultNFTDataIndex;
		public int nftDataIndex = DefaultNFTDataIndex;

		private String assetBundlePath;
		private bool bundle_download=false;
		private ILoadBundleEventHandler mILoadBundleEventHandler;
		/// <summary>
		/// Built on first read from the editor-set id, group, name and size. It is loaded from the
		/// LOCAL path and registered with KeyManager only if no key with that id exists yet.
		/// HasTarget is set either way, so Key.UpdateTransformation treats the key as tracked
		/// rather than as a new recognition.
		/// </summary>
		public override IKEY Recokey  {
			get {
				if(m_key ==null)
				{
					m_key=new ImageKey(keyID_Editor,false,keyGroup_Editor);
					m_key.ImgName=imageName;
					m_key.Width=(int)imgWidth;
					m_key.Height=(int)imgHeight;
					if (!KeyManager.Instance().contain(m_key.KeyID)) {
						if (m_key.load (KeyPathType.LOCAL)) {	
							KeyManager.Instance ().addKey (m_key);
						}
					}
					m_key.HasTarget=true;
				}
				return m_key;
			}
			set {
				m_key = value;
				m_key.HasTarget=true;
			}
		}
			
		public override float UnityPixelRatio {
			get {
				// Zero means "not computed yet". The native call fills Width_Unity and
				// Height_Unity, and the ratio is Width_Unity divided by PixelWidth. If the result
				// is still zero, 1 is returned and the computation is retried on the next read.
				if (unityPixelRatio == 0f) {
					HiARPlugin.hiarSetTargetOptionFloat (this.Recokey.TargetID,option, currentNFTScale);
					Int32 imageSizeX, imageSizeY;
					HiARPlugin.hiarGetTargetPatternInfo(this.Recokey.TargetID,this.patternID, null, out this.Width_Unity, out this.Height_Unity,out imageSizeX, out imageSizeY);
					this.unityPixelRatio = Width_Unity/this.PixelWidth;
				}
				return unityPixelRatio==0f?1f:unityPixelRatio;
			}
			set {
				unityPixelRatio = value;
			}
		}

		public void Update(){
			// The flag is cleared before loading, so one finished download causes exactly one
			// load, run from whatever calls Update.
			if (bundle_download){
				bundle_download=false;
				LoadBundle (assetBundlePath);	
			}
		}

		/// <summary>
		/// Check the specified target.
		/// </summary>
		/// <param name="target">Target.</param>
		public void Check(IHsGameObject target) {
			// A null target, and any status other than OK, Loading or HasConfig (such as NotReady
			// or Error), is ignored.
			if (null == target) return;

			if (IHsLoadStatus.OK == target.Status) {
				// 配置3D组件
				ConfigCloudObject(target);
				// Setting HasConfig fires the target's callback. If that callback was set to Check
				// earlier, it re-enters here, reaches the HasConfig branch and only logs, so
				// configuration runs once.
				target.Status = IHsLoadStatus.HasConfig;

			} else if (IHsLoadStatus.Loading == target.Status) {
				// 进度未完成，先不配置
				target.OnStatusChange =  Check;

			} else if (IHsLoadStatus.HasConfig == target.Status) {
				// do nothing
				LogUtil.Log("has config");
			}
		}

		/// <summary>
		/// Configs the cloud object.
		/// </summary>
		/// <param name="target">Target.</param>
		public virtual void ConfigCloudObject(IHsGameObject target) {
		}

		/// <summary>
		/// Loads the bundle.
		/// </summary>
		/// <param name="filePath">File path.</param>
		public void LoadBundle(string filePath) {
			Check(this.GetHsGameobject(filePath));
		}

		public void downloadBundleFromHiAR (RecoResult recoResult){
			
			// The bundle file is named after the key id plus ".unity3d" in the resource manager's
			// bundle folder. This reads m_key directly, so the key must already be set.
			assetBundlePath = Path.Combine( ResourceManager.Instance().assetBundlePath, m_key.KeyID + ".unity3d");
				
			// Downloads only when the file is absent and the key has content. In every other case
			// the path is loaded directly.
			if(File.Exists (assetBundlePath)==false && !String.IsNullOrEmpty (Recokey.Content)){
				mILoadBundleEventHandler.OnLoadBundleStart(Recokey.Content);
				ResourceManager.Instance().downloadBundle(recoResult.KeyId, recoResult.AssetBundleUrl,
					()=>{
						bundle_download=true;
						HiARUtils.updateU3DList(m_key.KeyID, m_key.SourceID);
						mILoadBundleEventHandler.OnLoadBundleComplete();
						
					},
					(e)=>{
						mILoadBundleEventHandler.OnLoadBundleError(e);
					},
					(pro)=>{
						mILoadBundleEventHandler.OnLoadBundleProgress(pro);
					});
			}else{
				LoadBundle (assetBundlePath);
			}
		}

		/// <summary>
		/// The handler is called without a null check during downloads, so it must be registered
		/// before downloadBundleFromHiAR starts one.
		/// </summary>
		public void RegisterILoadBundleEventHandler(ILoadBundleEventHandler iLoadBundleEventHandler){
			this.mILoadBundleEventHandler = iLoadBundleEventHandler;
		}
	}
}
