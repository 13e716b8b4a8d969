/*
 * Loads one prefab from an asset bundle, instantiates it under a host MonoBehaviour and reports
 * progress through a status value. Progress starts a coroutine on the caller's MonoBehaviour. The
 * coroutine moves Status from NotReady to Loading, then to OK or Error. Each real change of Status
 * invokes OnStatusChange with this object. Hide reparents the loaded instance and deactivates it,
 * and Destroy removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace branerix {
	/// <summary>
	/// Hs game object.
	/// </summary>
	public class HsGameObject:IHsGameObject {

		/// <summary>
		/// Holds the load state. Write through Status rather than this field so that listeners are
		/// notified.
		/// </summary>
		private IHsLoadStatus status;
		// 资源url
		private string url;
		// 资源实体
		private GameObject hsGameObjectInstance;

		// 资源加载回调
		public Action<HsGameObject>  onStatusChange;
		/// <summary>
		/// Starts in NotReady by writing the field directly, so no OnStatusChange callback fires
		/// during construction.
		/// </summary>
		public HsGameObject (string url)
		{
			Url = url;
			// 初始状态
			status = IHsLoadStatus.NotReady;
		}
		//get\set
		public string Url  {
			get {
				return url;
			}
			set {
				url = value;
			}
		}

		public GameObject HsGameObjectInstance  {
			get {
				return hsGameObjectInstance;
			}
			set {
				hsGameObjectInstance = value;
			}
		}

		/// <summary>
		/// Setting the same value again is ignored, so the callback fires only on a real
		/// transition. The callback runs synchronously inside the setter, so a handler that sets
		/// Status again re-enters this setter before the first call returns.
		/// </summary>
		public IHsLoadStatus Status {
			get {
				return status;
			}
			set {
				//状态排重
				if (status != value) {
					status = value;
					//有回调，就调用
					if (OnStatusChange != null)
						OnStatusChange (this);
				}
			}
		}

		/// <summary>
		/// A single delegate slot: assigning replaces any earlier handler rather than adding to it.
		/// </summary>
		public Action<HsGameObject> OnStatusChange {
			get {
				return onStatusChange;
			}
			set {
				onStatusChange = value;
			}
		}

		/// <summary>
		/// Loads the bundle.
		/// </summary>
		/// <param name="monoBehaviour">Mono behaviour.</param>
		public void Progress (MonoBehaviour monoBehaviour)
		{
			// The coroutine belongs to the given MonoBehaviour and the loaded instance is parented
			// under its transform, so that component must outlive the load.
			monoBehaviour.StartCoroutine (loadBundle (monoBehaviour));
		}

		IEnumerator loadBundle(MonoBehaviour monoBehaviour)
		{
			Status = IHsLoadStatus.Loading;

				
			// The platform prefix is prepended to the stored url to form the download location.
			string pathOnPlatform = Platform.PlatformPath() + url;


			// LoadFromCacheOrDownload treats the integer as a version. A cached bundle with a
			// matching version is reused, and a different version causes a new download.
			WWW www = WWW.LoadFromCacheOrDownload(pathOnPlatform, (int)File.GetLastWriteTime(url).ToBinary());


            yield return www;
            if (www.error == null){
                AssetBundle bundle = www.assetBundle;

                LogUtil.Log("------------LoadFromCacheOrDownload------packagePath--------" + url);
                if (bundle != null)
                {
                    // Only the first asset name in the bundle picks the prefab to load.
                    string prefabName = HiARFileUtil.getPrefabName(bundle.GetAllAssetNames()[0]);
                    AssetBundleRequest request = bundle.LoadAssetAsync(prefabName, typeof(GameObject));
                    yield return request;
                    // Instantiated under the host and deactivated at once, so it stays hidden
                    // until a caller enables it.
                    GameObject resourceGameObject = UnityEngine.Object.Instantiate(request.asset) as GameObject;
                    resourceGameObject.transform.parent = monoBehaviour.transform;
                    resourceGameObject.SetActive(false);
                    // Unload(false) frees the bundle's data but keeps the loaded assets alive, so
                    // the new instance keeps its meshes and materials.
                    bundle.Unload(false);
                    LogUtil.Log(" ===========  downloadBundle  end ========");
                    // The instance is stored before Status becomes OK so that OnStatusChange
                    // handlers can read it.
                    hsGameObjectInstance = resourceGameObject;
                    Status = IHsLoadStatus.OK;
                } else {
                    Status = IHsLoadStatus.Error;
                }
            }else{
				LogUtil.Log(www.error);
				Status = IHsLoadStatus.Error;
            }

		}

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public void Destroy() {
			UnityEngine.Object.Destroy(hsGameObjectInstance);
		}

		/// <summary>
		/// Hide the specified transform.
		/// </summary>
		/// <param name="transform">Transform.</param>
		public void Hide(Transform transform) {
			// Local scale, position and rotation are saved and restored after reparenting, because
			// assigning transform.parent keeps the world pose and rewrites the local values.
			if (HsGameObjectInstance != null) {
				// 该方法只对单层绑定有效，如果3D多层结构，需要重写此方法
				Vector3 scale = HsGameObjectInstance.transform.localScale;
				Vector3 position = HsGameObjectInstance.transform.localPosition;
				Quaternion rotation = HsGameObjectInstance.transform.localRotation;

				HsGameObjectInstance.transform.parent = transform;
				HsGameObjectInstance.transform.localScale = scale;
				HsGameObjectInstance.transform.localPosition = position;
				HsGameObjectInstance.transform.localRotation = rotation;
				HsGameObjectInstance.SetActive(false);
			}
		}
	}
}
