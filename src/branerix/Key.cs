/*
 * A base recognition key. It holds a target's identity, size and content, the native target id it
 * is registered under, and its per-frame pose and tracking state. load and unload depend on
 * whether the native plugin is initialized and on TargetID. Each frame, UpdateTransformation pulls
 * the pose matrix and visibility from the plugin. For keys not yet bound to a target it fires a
 * recognition callback; for bound keys it turns visibility changes into RECOGNIZE, TRACKING, LOST
 * or FREE. M_RecoResult copies the key's fields into one reusable result object.
 */
using UnityEngine;
using System;


namespace branerix
{
	public class Key :IKEY {

		private String keyID;
		private String imgName;
		private String keyGroup;
		private String sourceID;
		private String content;
		private int width;
		private int height;
		private String reference;
		protected KeyStatus status;
		protected KeyType type;
		public int previous_visibleValue=0;
		public int visibleValue =  0;
		public bool hasTarget = false;
		public bool persistent;

		public const int NO_ID = -1;
		public int targetID;

		// must be 16 length
		public float[] matrixRawArray = new float[16];

		public bool isDynamicLoad = false;

		public bool isCloudReco=false;

		public RecoResult recoResult;

		public Key(String  ID, KeyType keytype, bool persistentFlag,String group="")
		{
			this.keyID = ID;
			this.keyGroup = group;
			this.type = keytype;
			// KeyComparer parses this fixed-format timestamp to order keys by when they were last
			// seen.
			this.reference = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			this.persistent = persistentFlag;
			this.TargetID =  NO_ID;
			this.isDynamicLoad = false;
		}

		public Key(CloudTargetData data)
		{
			keyID = data.keyId;
			imgName = data.imgName;
			keyGroup = data.keyGrounp;
			SourceID = data.sourceId;
			Content = data.content;
			Width = data.width;
			Height = data.height;
			type = data.type;
			reference = data.lastReference;
			// Keys rebuilt from stored cloud data are always persistent and marked as
			// cloud-recognized.
			Persistent=true;

			this.TargetID =  NO_ID;
			this.isCloudReco=true;
		}



		/// <summary>
		/// Returns true only when the caller should go on to register the target. A false return
		/// means it is already registered or the plugin is not ready, and status is left unchanged.
		/// </summary>
		public virtual bool load(KeyPathType pathType) {
			//already loaded
			if (TargetID !=  NO_ID) {
				return false;
			}

			//wait resume 
			if (!HiARPlugin.inited) {
				return false;
			}

			status = KeyStatus.LOAD;
			return true;
		}

		public virtual void unload() {
			if (this.TargetID == NO_ID) {
				return;
			}


			// The native target is removed only while the plugin is initialized, but TargetID and
			// status are reset in either case.
			if (HiARPlugin.inited) {
				HiARPlugin.hiarRemoveTarget (this.TargetID);
			}

			status = KeyStatus.UNLOAD;
			this.TargetID = NO_ID;
		}
			
		public bool UpdateTransformation(Action<RecoResult> actionCloud,Action<RecoResult> actionDynamic)
		{
			// An unregistered key, or one checked while the plugin is uninitialized, reports -1,
			// which every later check here treats as not visible.
			if (TargetID== NO_ID || !HiARPlugin.inited) {
				visibleValue = -1;
				return false;
			}

			if (Application.isPlaying) {
				// Outside play mode, visibleValue keeps its previous value.
				visibleValue = HiARPlugin.hiarGetTargetTransformation (TargetID, matrixRawArray, (int)type);
			}

			//recognize
			if (!hasTarget && visibleValue==1 ) {
				if (isCloudReco&&actionCloud!=null) {
					actionCloud(this.M_RecoResult);
				}else if (isDynamicLoad && actionDynamic != null) {
					actionDynamic(this.M_RecoResult);
				}
				return true;
			}

			//tracking
			if (hasTarget) {
				// Example: previous 0 and now 1 gives RECOGNIZE, and the next frame at 1 gives
				// TRACKING. A following frame with any value other than 1 gives LOST, and one more
				// such frame gives FREE.
				if (VisibleValue == 1) {
					if (previous_visibleValue == 0) {
						status = KeyStatus.RECOGNIZE;
					} else {
						status = KeyStatus.TRACKING;
					}
				} else  {
					if (previous_visibleValue == 1) {
						previous_visibleValue = 0;
						status = KeyStatus.LOST;
					} else {
						status = KeyStatus.FREE;
					}

				}
			}

			previous_visibleValue = visibleValue;

			//valid transform is `visibleValue == 1`
			if (visibleValue == 1) {
				return true;
			}

			return false;
		}

		public void updateTimeStamp(){
			reference = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}


		public KeyType getType() {
			return type;
		}

		public bool Persistent{
			get{ return persistent;}
			set { persistent = value;}
		}

		public KeyStatus Status{
			get{ return status;}
			set{status = value ;}
		}

		public bool IsCloudReco{
			get{ return isCloudReco;}
			set{ isCloudReco = value;}
		}

		public bool IsDynamicLoad{
			get{ return isDynamicLoad;}
			set{ isDynamicLoad = value;}
		}

		public int TargetID{
			get{ return targetID;}
			set{targetID=value;}
		}

		/// <summary>
		/// Reuses one result object and refreshes it from the key's fields on every read, so any
		/// field a caller set on it is overwritten at the next read. AssetBundleUrl is taken from
		/// Content.
		/// </summary>
		public RecoResult M_RecoResult{
			get{ 
				if(recoResult==null){
					recoResult=new RecoResult();
				}
				recoResult.KeyId=keyID;
				recoResult.ImgName =imgName;
				recoResult.keyType = type;
				recoResult.IsCloudReco=isCloudReco;
				recoResult.IsDynamicLoad=isDynamicLoad;
				recoResult.KeyGroup=keyGroup;
				recoResult.AssetBundleUrl=content;
				recoResult.Width =width;
				recoResult.Height = height;
				return recoResult; 
			}
			set{ recoResult = value;}
		}

		public String KeyID{
			get{ return keyID;}
			set{ keyID=value;}
		}

		public String KeyGroup{
			get{ return keyGroup;}
			set{ keyGroup = value;}
		}

		public String SourceID{
			get{ return sourceID;}
			set{ sourceID = value;}
		}

		public String Content{
			get{ return content;}
			set{ content = value;}
		}

		public int Width{
			get{ return width;}
			set{ width = value;}
		}

		public int Height{
			get{ return height;}
			set{ height = value;}
		}

		public String ImgName{
			get{ return imgName;}
			set{ imgName = value;}
		}

		public String Reference{
			get{ return reference;}
			set{ reference = value;}
		}


		public float[] MatrixRawArray{
			get{ return matrixRawArray;}
			set{ matrixRawArray = value;}
		}

		public int VisibleValue{
			get{ return visibleValue;}
			set{ visibleValue = value;}
		}

		public bool HasTarget{
			get{ return hasTarget;}
			set{ hasTarget = value;}
		}

		public int Previous_visibleValue{
			get{ return previous_visibleValue;}
			set{ previous_visibleValue = value;}
		}

	}


}
