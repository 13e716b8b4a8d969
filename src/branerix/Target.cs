/*
 * MonoBehaviour that places a target GameObject from the pose of its recognized key and reports
 * tracking events. On each LateUpdate it turns the key's raw pose into transformationMatrix, or
 * builds a camera-facing pose when PlayFullScreen is set. Then, while playing, it branches on the
 * key's status: it moves the transform and calls the registered handler's found, tracked or lost
 * method, and resets a lost key to FREE. In center mode the engine object is moved instead, so the
 * target keeps its place. Recokey must be set before the first LateUpdate, because m_key is read
 * there without a null check. The class also holds one reference-counted model from
 * GameObjectManager and shows or hides its child objects.
 */
using System;
using HIAR.SDK.Util;
using UnityEngine;

namespace branerix
{
	/// <summary>
	/// Target 是显示模型的 gameobject 。隔离和 Unity 的接口。
	/// </summary>
	public class Target : MonoBehaviour, ITarget
	{
		protected IKEY  m_key;
		private const string LogTag = "Target === ";

		public string keyID_Editor;
		public string keyGroup_Editor;

		/// <summary>
		/// UnityPixelRatio is derived from these sizes as Width_Unity / PixelWidth.
		/// </summary>
		public float PixelWidth = LoadDataSetHelper.DefaultLength;
		public float PixelHeight = LoadDataSetHelper.DefaultLength;
		public float unityPixelRatio = 0;

		[NonSerialized]
		public float Width_Unity = 1;
		[NonSerialized]
		public float Height_Unity = 1;
		/// <summary>
		/// When true, updateTransForm moves the engine object rather than this target.
		/// </summary>
		public bool _isCenter = false;
		/// <summary>
		/// While false, updateTransForm changes no transform at all, so the target stays where it
		/// last was.
		/// </summary>
		private bool _canTargetMove  = true;

		/// <summary>
		/// The transformation matrix.
		/// </summary>
		protected Matrix4x4 transformationMatrix;

		private static Matrix4x4 _centerTrans = Matrix4x4.identity;

		private IHsGameObject hsGameobject = null;
		private ITrackableEventHandler mITrackableEventHandler;
		private HiAREngine engine;

		public void disableTargetMovement()
		{
			_canTargetMove = false;
		}

		public void enableTargetMovement()
		{
			_canTargetMove = true;
		}

		/// <summary>
		/// Registers the trackable event handler.
		/// </summary>
		/// <param name="iTrackableEventHandler">I trackable event handler.</param>
		public void RegisterTrackableEventHandler(ITrackableEventHandler iTrackableEventHandler)
		{
			mITrackableEventHandler = iTrackableEventHandler;
		}

		/// <summary>
		/// A zero value means the ratio has not been set; it is then computed and cached as
		/// Width_Unity / PixelWidth, for example 1 / 500 = 0.002. If the result is still zero, 1 is
		/// returned, so callers that divide by it never get zero.
		/// </summary>
		public virtual float UnityPixelRatio
		{
			set{ unityPixelRatio = value; }
			get
			{
				if (Math.Abs(unityPixelRatio) < float.Epsilon) 
				{
					unityPixelRatio = (Width_Unity / PixelWidth);
				}

				return Math.Abs(unityPixelRatio)<float.Epsilon?1:unityPixelRatio;
			}
		}

		public virtual IKEY Recokey {
			get {
				return m_key; 
			}
			// The value must be non-null, since it is marked as having a target right away.
			set {
				m_key = value;
				m_key.HasTarget = true;
			}
		}


		/// <summary>
		/// update Target status and Target m_recoResult
		/// </summary>
		public void LateUpdate()
		{

			//update pose  “ m_key.M_RecoResult.Pose ” to  Matrix4x4 “transformationMatrix”
			updateMatrix ();

			// The scale is reset to one every frame outside full-screen mode, so a scale set by
			// updateTransForm in full-screen mode does not carry over.
			if (!PlayFullScreen) {
				transform.localScale = UnityEngine.Vector3.one;
			}
				
			if (Application.isPlaying) {

				//check target status.
				if (m_key.Status == KeyStatus.RECOGNIZE) {

					// The status is not changed here, so a cloud key is handed to KeyManager on
					// every frame in which it stays RECOGNIZE.
					if (m_key.M_RecoResult.IsCloudReco) {
						//addKey
						KeyManager.Instance().addKeyToDataManager(m_key);
					}

					LogUtil.Log (LogTag + "----KeyID: " + m_key.KeyID + "-------- type----------" +  m_key.GetType());

					updateTransForm();
					if (mITrackableEventHandler != null) {
						mITrackableEventHandler.OnTargetFound (m_key.M_RecoResult);
					}
				} else {
					if (m_key.Status == KeyStatus.TRACKING) {

						updateTransForm();
						if (mITrackableEventHandler != null) {
							mITrackableEventHandler.OnTargetTracked(m_key.M_RecoResult,transformationMatrix);
						}
					} else {
						if (m_key.Status == KeyStatus.LOST) {
							if (mITrackableEventHandler != null) {
								mITrackableEventHandler.OnTargetLost (m_key.M_RecoResult);
							}
							// Resetting to FREE makes OnTargetLost fire once per loss; a FREE key
							// matches none of these branches.
							m_key.Status = KeyStatus.FREE;
						} 

					}
				}
			}

		}


		public HiAREngine getEngine(){
			// The engine is found and cached on first use; updateTransForm uses
			// HiAREngine.instance instead of this cache.
			return engine ?? (engine = UnityEngine.Object.FindObjectOfType<HiAREngine>());
		} 

		private void updateTransForm(){

			// The scale is computed every time but applied only when PlayFullScreen is set.
			float scale = getFullScreenRatio(Height_Unity,Width_Unity);

			if (_canTargetMove) {
				var _hiar = HiAREngine.instance.gameObject;

				if (_isCenter) {

					// The target's world matrix is saved, the pose is applied to the target, and
					// the engine is set to origin * cur.inverse. The target is then restored to
					// origin, so tracked motion moves the world around a fixed target.
					Matrix4x4 origin = transform.localToWorldMatrix;

					updateTransform(transform,transformationMatrix,scale,UnityPixelRatio);

					Matrix4x4 cur = transform.localToWorldMatrix;

					HiARMoventUtils.FromMatrix4x4(_hiar.transform, origin * cur.inverse);

					HiARMoventUtils.FromMatrix4x4(transform, origin);

					if (PlayFullScreen) {

						transform.localScale = new Vector3 (scale,scale,scale);
					}

				} else {

					updateTransform(transformationMatrix,scale,UnityPixelRatio);

					// The engine's world matrix is composed with the target's new pose, so the
					// target is placed relative to wherever the engine object is.
					HiARMoventUtils.FromMatrix4x4(transform, _hiar.transform.localToWorldMatrix * transform.localToWorldMatrix);
				}
			
			}


		}

		private void updateTransform (Matrix4x4 pose, float scale,float pixelRatio)
		{
			// The translation is divided by the pixel ratio; with a ratio of 0.002, a translation
			// of 1 becomes a position of 500.
			transform.position = MathFunctions.PositionFromMatrix(pose) * (1 / pixelRatio);
			transform.rotation = MathFunctions.QuaternionFromMatrix(pose);

			if (PlayFullScreen) {
				transform.localScale = new Vector3 (scale,scale,scale);
			} 
		}

		private void updateTransform (Transform trans ,Matrix4x4 pose, float scale,float pixelRatio)
		{
			trans.position = MathFunctions.PositionFromMatrix(pose) * (1 / pixelRatio);
			trans.rotation = MathFunctions.QuaternionFromMatrix(pose);

		}


		private void updateMatrix()
		{
			// The matrix is rebuilt only while VisibleValue is 1; otherwise the previous pose
			// stays in use.
			if (Recokey.VisibleValue == 1) {

				if (PlayFullScreen) {

					//left hand to right hand
					Matrix4x4 rhMatrix = Matrix4x4.Scale (Vector3.one*UnityPixelRatio);

					// In full screen the tracked pose is ignored and a synthetic camera-facing
					// pose is used. It is then turned 270° about x followed by 270° about z (up *
					// forward applies forward first).
					float[] pose = setIdentifyPose (1f);

					Matrix4x4 m = MathFunctions.MatrixFromFloatArray (pose);

					transformationMatrix = MathFunctions.LHMatrixFromRHMatrix (m);

					Quaternion forward = Quaternion.AngleAxis (270, Vector3.right);
					Quaternion up = Quaternion.AngleAxis (270, Vector3.forward);

					Quaternion asr = up * forward;

					Matrix4x4 correctionMatrix = Matrix4x4.TRS (Vector3.zero, asr, Vector3.one);

					transformationMatrix = transformationMatrix * correctionMatrix * rhMatrix;

				} else {

					float[] pose = m_key.MatrixRawArray;

					Matrix4x4 m = MathFunctions.MatrixFromFloatArray (pose);

					transformationMatrix = MathFunctions.LHMatrixFromRHMatrix (m);

					//left hand to right hand
					Matrix4x4 rhMatrix = Matrix4x4.Scale (Vector3.one*UnityPixelRatio);
					Matrix4x4 correctionMatrix = Matrix4x4.TRS (Vector3.zero, Quaternion.Euler(Vector3.right * 270), Vector3.one);
					Matrix4x4 centerOffsetMatrix = Matrix4x4.TRS (new Vector3 (Width_Unity * 0.5f, 0.0f, Height_Unity * 0.5f), Quaternion.identity, Vector3.one);
					// Applied right to left to points: the ratio scale first, then the half-width
					// and half-height offset in x and z, then the 270° turn about x, then the
					// tracked pose.
					transformationMatrix = transformationMatrix * correctionMatrix * centerOffsetMatrix * rhMatrix;
				}

			}

		}

		public GameObject TargetGameObject{ set; get ;}

		/// <summary>
		/// Removes the mesh filter and renderer so that this object no longer draws its own image;
		/// the result is always true.
		/// </summary>
		public bool RemoveBgImg(){

			MeshFilter filter = GetComponent<MeshFilter> ();
			if (filter != null) Destroy (filter);

			MeshRenderer render = GetComponent<MeshRenderer> ();
			if (render != null) Destroy (render);

			return true;
		}
			

		public virtual void OnCloudRecognationSuccess( CloudData cloudData){
			LogUtil.Log ("OnCloudRecognationSuccess : " + cloudData.TargetId);
		}


		/// <summary>
		/// Holds one model reference at a time: the same URL reuses it, and a different URL
		/// releases the old one before fetching the new one.
		/// </summary>
		public IHsGameObject GetHsGameobject (string url) {
			if (hsGameobject == null) {
				hsGameobject = GameObjectManager.Instance ().refFromUrl(url);

			} else if (!hsGameobject.Url.Equals (url)) {
				DestroyGameOjbect ();
				hsGameobject = GameObjectManager.Instance ().refFromUrl (url);
			} 
			return hsGameobject;
		}

		public void DestroyGameOjbect () {
			if (hsGameobject != null) {
				GameObjectManager.Instance ().unref (hsGameobject);
				// Clearing the field makes repeated calls no-ops.
				hsGameobject = null;
			}
		}

		public void ShowModelGameObject ( ) {
			for (int i = 0; i < this.transform.childCount; i++) {
				this.transform.GetChild (i).gameObject.SetActive (true);
			}
		}

		public void HideModelGameObject () {

			// Cloud or dynamically loaded targets are destroyed along with their model. Others
			// only deactivate their children, so ShowModelGameObject can bring them back.
			if (m_key.IsCloudReco || m_key.IsDynamicLoad) {
				Recokey.HasTarget = false;
				UnityEngine.Object.Destroy(this.gameObject);
				UnityEngine.Object.Destroy(this);

				DestroyGameOjbect ();
				return;
			}

			for (int i = 0; i < this.transform.childCount; i++) {
				this.transform.GetChild (i).gameObject.SetActive (false);
			}

		}

		public bool PlayFullScreen { set; get; }

		public float[] setIdentifyPose (float factor)
		{
			float svgScheRatio = 10.0f;
			float[] matrix = new float[16];
			float[] projectMatrix = MathFunctions.FloatArrayFormMatirx(BackgroundCamera.projectMatrix);

			// Depth is chosen so that the target's width fills the view. For example, with
			// originProjectMatrix[5] = 2, ffov = 20 / 2 = 10, and Width_Unity 1 gives transZ = 10
			// * 1 / 10 = 1; a factor of 2 would halve it.
			float ffov = svgScheRatio * 2.0f / Math.Abs(BackgroundCamera.originProjectMatrix[5]);
			float transZ = svgScheRatio * Width_Unity / ffov;
			transZ = transZ/factor;

			// px and py solve a 2×2 system by Cramer's rule: projection elements 0, 1, 4 and 5
			// form the matrix and ax is its determinant, while the right-hand sides come from
			// elements 8, 9, 12 and 13 at depth transZ.
			float ax = projectMatrix[0] * projectMatrix[5] - projectMatrix[4] * projectMatrix[1];
			float px = (projectMatrix[4] * projectMatrix[9]* transZ + projectMatrix[4] * projectMatrix[13]
				- projectMatrix[5] * projectMatrix[8] * transZ - projectMatrix[5] * projectMatrix[12]) / ax;
			float py = (projectMatrix[1] * projectMatrix[8] * transZ + projectMatrix[1] * projectMatrix[12]
				- projectMatrix[0] * projectMatrix[9] * transZ - projectMatrix[0] * projectMatrix[13]) / ax;

			matrix [0] = 0;
			matrix [1] = 1;
			matrix [2] = 0;
			matrix [3] = 0;

			matrix [4] = -1;
			matrix [5] = 0;
			matrix [6] = 0;
			matrix [7] = 0;

			matrix [8] = 0;
			matrix [9] = 0;
			matrix [10] = 1;
			matrix [11] = 0;

			matrix [12] = -px;
			matrix [13] = -py;
			matrix [14] = -transZ;
			matrix [15] = 1;

			return matrix;
		}


		/// <summary>
		/// 计算全屏比例
		/// </summary>
		/// <param name="heightUnity">目标的高度</param>
		/// <param name="widthUnity">目标的宽度</param>
		/// <returns></returns>
		private static float getFullScreenRatio(float heightUnity,float widthUnity){
			// The longer screen side is always treated as the width, so the result does not depend
			// on orientation.
			int deviceWidth = Screen.width > Screen.height ? Screen.width : Screen.height;
			int deviceHeight = Screen.width > Screen.height ? Screen.height : Screen.width;

			float height = deviceHeight * heightUnity / widthUnity;

			float deviceRatio = deviceWidth*1.0f/deviceHeight;
			//引擎的长宽比
			float sceneRatio = deviceHeight*1.0f/height;

			float ratio = 1;
			// sceneRatio reduces to widthUnity / heightUnity. On 1920×1080 (deviceRatio 1.78), a
			// target 2 wide and 1 high gives sceneRatio 2, so the result is the device ratio 1.78.
			// A square target gives sceneRatio 1, so the result is 1.
			if (deviceRatio > sceneRatio) {
				ratio = deviceHeight*1.0f/height;
			}
			else{
				ratio = deviceWidth*1.0f/deviceHeight;
			}

			return ratio;
		}

	}



}
