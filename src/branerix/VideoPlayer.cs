/*
 * Shows a video on this object's renderer from one of three sources: a clip under streaming assets
 * (or the Android cache), a streamed URL, or a downloaded copy cached under the URL's MD5. Awake
 * builds a platform backend through VideoPlayerFactory. Start, or a later OnEnable, resolves the
 * path. Update turns the needOpenVideo and needDownloadVide flags into OpenVideo and DownLoadVideo
 * calls. The open callback copies the backend's texture into the material and sets
 * needUpdateVideoTexture; after that, Update pushes a frame every frame and the public control
 * methods start to act. OnDisable pauses, saves the position and destroys the texture, so each
 * enable reopens the video.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using Ripple.Operation;
using System;
using branerix;
using HIAR.SDK.Util;

namespace branerix
{
	/// <summary>
	/// Overrides BaseVideoPlayer's control API. Every control call is forwarded to the backend bvp,
	/// but only once an open has completed.
	/// </summary>
	public class VideoPlayer : BaseVideoPlayer
	{
        [HideInInspector]
		public bool m_isTransparent = false;
		public bool IsTransparent
		{
			get { return m_isTransparent; }
			set { m_isTransparent = value; }
		}
		/// <summary>
		/// Computed only in the download branch of InitVideoPlayer. It names the cached file
		/// &lt;md5&gt;.mp4 in the Video folder.
		/// </summary>
		private string urlMd5;
		/// <summary>
		/// Captured in Awake and written back in OnDisable and in every open callback.
		/// </summary>
		private Vector3 originScale;

        //资源加载相关信息（本地，网络）
        [HideInInspector]
        public string m_localPath = "video.mp4";      //UnityPath
        /// <summary>
        /// Relative clip path. InitVideoPlayer joins it to streaming assets, or to the temporary
        /// cache on Android. It is ignored when AbsolutePath is non-empty.
        /// </summary>
        public string LocalPath {
            get{ return m_localPath;}
            set{ m_localPath= value;}
        }
        /// <summary>
        /// Used only when IsLocal is false. It is either handed to the backend directly
        /// (StreamVideo) or downloaded and cached.
        /// </summary>
        [HideInInspector]
        public string m_webUrl = "Http://";		  //Web path
        /// <summary>
        /// Read only when IsLocal is false. True passes the URL straight to the backend; false
        /// takes the download-and-cache branch.
        /// </summary>
        [HideInInspector]
        public bool m_streamVideo = true;
        public bool StreamVideo {
            get{return m_streamVideo;}
            set{m_streamVideo = value;}
        }
        /// <summary>
        /// Takes priority over both web modes in InitVideoPlayer.
        /// </summary>
        [HideInInspector]
        public bool m_isLocal = true;               //是否读取本地资源
        public bool IsLocal{
            get{ return m_isLocal;}
            set{ m_isLocal = value;}
        }
        
        public string VideoUrl{
            get{ return m_webUrl;}
            set{ m_webUrl = value;}
        }

        [HideInInspector]
        public bool m_isLoop = true;
		[HideInInspector]
		public bool m_isFirstCreate = true;
        [HideInInspector]
        public bool m_autoPlay = true;
        /// <summary>
        /// Single optional download listener. Registering again replaces it, and every call to it
        /// checks for null.
        /// </summary>
        ILoadVideoEventHandler loadVideoEventHandler;
        public void RegisterLoadVideoEventHandler(ILoadVideoEventHandler eventHandler){
            loadVideoEventHandler = eventHandler;
        }
        /// <summary>
        /// When non-empty, it replaces the streaming-assets path. It only takes effect if set
        /// before InitVideoPlayer runs, that is, before Start or before a re-enable that still has
        /// no path.
        /// </summary>
        private string absolutePath = "";
        /// <summary>
        /// Set from VideoControl.AddVideoPlayer on each enable after the first. When true,
        /// OpenVideo does a full open and the callback rewinds to position 0.
        /// </summary>
        private bool isNewPlayer;

        /// <summary>
        /// Only TransparentColor is acted on here. Awake writes _DeltaColor and _MaskColor to the
        /// material once, so later changes to the color fields don't reach it.
        /// </summary>
        [HideInInspector]
        public TransParentOptions m_transParentOption = TransParentOptions.None;
        public TransParentOptions TransParentOption{
            get { return m_transParentOption;}
        }
        
        public string AbsolutePath
        {
            get { return absolutePath; }
            set { absolutePath = value; }
        }

        //播放视频方式定义
        public bool IsLoop
        {
            get { return m_isLoop; }
            set { m_isLoop = value; }
        }
        //播放视频方式定义
        public bool AutoPlay
        {
            get { return m_autoPlay; }
            set { m_autoPlay = value; }
        }

		[HideInInspector]
		public Color m_maskColor = new Color (0f, 0f, 0f, 0f);
		[HideInInspector]
		public float m_DeltaColor = 10.0f;

		public float DeltaColor
		{
			get { return m_DeltaColor; }
		}
		public Color MaskColor
		{
			get { return m_maskColor; }
		}
        /// <summary>
        /// Created in Awake by the factory. It is null on platforms the factory doesn't list, and
        /// again after OnApplicationQuit.
        /// </summary>
        private BasePlayer bvp = null;                      //视频流播放控制
        /// <summary>
        /// Falls back to the renderer's material in Awake. The open callback sets its mainTexture
        /// and assigns it back to the renderer.
        /// </summary>
        private Material m_mPlay = null;                    //播放视频的材质球
		public Material PlayMaterial {
			get {return m_mPlay;}
			set {m_mPlay = value;}
		}
        /// <summary>
        /// Copy of the backend's texture, made in the open callback. OnDisable destroys it, so
        /// every enable needs a new open.
        /// </summary>
        private Texture2D m_movieTexture = null;            //当前视频的纹理
        /// <summary>
        /// Gate for Update's frame push and for every public control call. It is set only at the
        /// end of a successful open callback, and cleared in OnDisable and at the start of
        /// OpenVideo.
        /// </summary>
        private bool needUpdateVideoTexture = false;        
        /// <summary>
        /// Stays null until InitVideoPlayer picks a local or stream path, or until a download
        /// finishes. Once non-null, OnEnable reopens without resolving the path again.
        /// </summary>
        private string m_videoPath = null;                  

        Target target;

        /// <summary>
        /// The first OnEnable is skipped because Start performs the initial InitVideoPlayer.
        /// </summary>
        bool m_isFirstOnEnable = true;
        protected enum EnableState { enable, disable };
        /// <summary>
        /// Checked in the open callback. A backend that answers after OnDisable is paused instead
        /// of shown.
        /// </summary>
        protected EnableState m_enableState = EnableState.disable;

        protected enum PlayState { READY, PLAYING, PAUSE, STOP };
        /// <summary>
        /// Last requested state. Autoplay only resumes from READY or PLAYING, so a Pause or Stop
        /// survives a disable and re-enable unless a full open resets it.
        /// </summary>
        private PlayState pState = PlayState.READY;

        public enum TransParentOptions
        {
            None = 0,
            TransparentColor = 1,
            TransparentLeftAndRight = 2,
            TransparentUpAndDown = 3,
        }

        /// <summary>
        /// Runs before Start and OnEnable. It captures the scale, picks the material, pushes the
        /// transparency settings and builds the backend, so the loop flag and the staged clip are
        /// in place before any open.
        /// </summary>
        public void Awake()
        {
            originScale = this.transform.localScale;
            if (m_mPlay == null)
            {
            m_mPlay = GetComponent<Renderer>().material;
            }
			if (m_mPlay != null) {
				if(TransParentOption == TransParentOptions.TransparentColor){
					m_mPlay.SetFloat ("_DeltaColor", m_DeltaColor);
					m_mPlay.SetColor ("_MaskColor", m_maskColor);
				}
			}
			// The factory returns null on platforms it does not list; every use of bvp checks
			// for null.
			bvp = VideoPlayerFactory.create (this);
			if (bvp != null) {
				bvp.Loop = m_isLoop;
				// Called with m_localPath whatever IsLocal says. The Android backend may copy the
				// clip here to the temporary cache path that InitVideoPlayer uses on Android.
				bvp.CopyVideoFileToPlatform (m_localPath);
			}
        }

		/// <summary>
		/// Request flag consumed by Update, so the open runs on the next frame rather than inside
		/// Start, OnEnable or the download callback.
		/// </summary>
		bool needOpenVideo = false;
		/// <summary>
		/// True once an open callback gets through while enabled. While it is false, OpenVideo asks
		/// the backend for a full initial open.
		/// </summary>
		bool hasOpend = false;
        public void Start()
        {
			InitVideoPlayer ();
        }

        public void OnEnable()
        {
            // Hidden until the open callback shows it again, so no stale frame appears.
            GetComponent<Renderer>().enabled = false;
            m_enableState = EnableState.enable;
            //when play mobile the first time ,it will do OnDisable  automatically
            //to fix the bug it cannot stream video from mobile the first tiem,
            //temporarily switch  StreamVideo option is okay, but to avoid first onenable do nothing
            if (m_isFirstOnEnable)
            {
                m_isFirstOnEnable = false;
            }
            else
            {
                // Only enables after the first register with VideoControl. The returned flag
                // decides whether the next open starts from scratch at position 0.
                isNewPlayer = VideoControl.getInstance().AddVideoPlayer(this);
                // A path from an earlier run is reused. A null path, for example while a download
                // is still pending, is resolved again.
                if (m_videoPath == null)
                {
                    InitVideoPlayer();
                }
                else
                {
                    needOpenVideo = true;
                }
            }
        }

        /// <summary>
        /// Set by InitVideoPlayer in the download branch. Update clears it before calling
        /// DownLoadVideo, so each request starts one download.
        /// </summary>
        bool needDownloadVide = false;
        //Update is called once per frame  
        public void Update()
        {
           
            if (needOpenVideo)
            {
                // OpenVideo clears needOpenVideo itself, so it runs once per request.
                OpenVideo();
            }
            // Because of the else, no texture is pushed on the frame that starts a download.
            if (needDownloadVide)
            {
                needDownloadVide = false;
                DownLoadVideo(m_webUrl);
            }
            else if(needUpdateVideoTexture)
            {
                // Fills m_movieTexture from the backend every frame once an open has finished.
                // needUpdateVideoTexture is only ever true after bvp was found non-null.
                bvp.UpdateTexture(m_movieTexture);
            }

        }
        public void OnApplicationPause(bool paused)
        {
			LogUtil.Log ("------------------- Videoplayer OnApplicationPause---------------------" + paused.ToString ());
            // Only pausing is handled. Nothing here resumes playback on unpause.
            if (paused)
            {
                if (Application.isPlaying)
                {
					if (bvp != null) bvp.Pause ();
                }
            }
        }

        public void OnDisable()
        {
			LogUtil.Log ("------------------- Videoplayer OnDisable---------------------");
            this.transform.localScale = originScale;
            needUpdateVideoTexture = false;
            needOpenVideo = false;
			if (bvp != null) {
				bvp.Pause ();
				// Saves the position so the next open callback can seek back to it, unless that
				// open is for a new player.
				bvp.CurrentPosition = bvp.getCurrentPosition ();
			}
            m_enableState = EnableState.disable;

            // Cancelling a live download and clearing its busy flag lets the next enable, which
            // finds m_videoPath still null, request the download again.
            if (request != null && request.live)
            {
                request.Cancel();
                isinDownloadVideo = false;
            }
			if (m_movieTexture != null) {
				// DestroyImmediate is used in the editor and Destroy at runtime, the same pattern
				// as for the backend's texture in OpenVideo.
				if (Application.isEditor) {
					DestroyImmediate (m_movieTexture);
				} else {
					Destroy (m_movieTexture);
				}
				m_movieTexture = null;
			}
        }
        public void OnDestroy()
        {
            // Counterpart of AddVideoPlayer in OnEnable.
            VideoControl.getInstance().RemovePlayer(this);
            LogUtil.Log("------------------- Videoplayer OnDestroy---------------------");
        }
        public void OnApplicationQuit()
        {
            LogUtil.Log("------------------- Videoplayer OnApplicationQuit---------------------");
 
			if (bvp != null) {
				bvp.Pause ();
				// From here on, every guarded call on bvp becomes a no-op.
				bvp = null;
			}
        }

        /// <summary>
        /// Resolves m_videoPath in priority order: local, stream, cached download. Example: with
        /// IsLocal and StreamVideo both false and a cache that needUpdateVideo accepts, the path
        /// becomes the Video folder plus &lt;md5&gt;.mp4 and opens next frame. If the cache is not
        /// accepted, only needDownloadVide is set and m_videoPath stays null.
        /// </summary>
        private void InitVideoPlayer()
        {
            if (IsLocal)
            {
				if (string.IsNullOrEmpty (absolutePath)) {
					m_videoPath = Path.Combine (Application.streamingAssetsPath, m_localPath);
					// On Android, streaming assets are packed inside the APK and not a plain file
					// path, so local clips are read from the temporary cache instead.
					if (Application.platform == RuntimePlatform.Android) {
						m_videoPath = Path.Combine (Application.temporaryCachePath, m_localPath);
					}
				} else {
					m_videoPath = absolutePath;
				}
					
                needOpenVideo = true;
            }
            else if (StreamVideo)
            {
                LogUtil.Log("StreamVideo");
                m_videoPath = m_webUrl;
                needOpenVideo = true;
            }
            else
            {
                urlMd5 = HiARUtils.Md5Sum(m_webUrl);  
                
                // needUpdateVideo decides from the hash and the URL whether the cached file must
                // be fetched again.
                if(HiARUtils.needUpdateVideo(urlMd5, m_webUrl)){
                    needDownloadVide =true;
                }else{
                    m_videoPath = Path.Combine(HiARFileUtil.getStreamingAssetsPath()+"/Video", urlMd5+".mp4");
                    needOpenVideo = true;
                }
 
            }
        }

		/// <summary>
		/// Runs from Update. It clears the frame gate, hides the renderer and hooks the backend's
		/// callbacks, then opens m_videoPath. isInitial is passed as the backend's isNewPlayer
		/// argument. When it is false, both the Android and Windows backends skip reloading and
		/// hand a fresh texture straight back.
		/// </summary>
		void OpenVideo()
        {
            needUpdateVideoTexture = false; 
            GetComponent<Renderer>().enabled = false;
            needOpenVideo = false;
            if (bvp == null) return;
            bvp.OnPrePared = onPrepared;
            bvp.OnOpened = onOpened;
			bool isInitial = false;
			if (isNewPlayer || !hasOpend ) {
                hasOpend = false;
				isInitial = true;
                // A full open resets the requested state to READY, so autoplay applies again.
                pState = PlayState.READY;
			}
			bvp.Open (m_videoPath.Trim(), (Texture2D texture) => 
			{
                // A callback that arrives after OnDisable pauses the backend and leaves hasOpend
                // false, so the next open is a full one again.
                if(m_enableState == EnableState.disable) {
                    bvp.Pause();
                    return;
                }
                hasOpend = true;
				// Keeps its own copy and destroys the texture the backend passed in. The copy is
				// what Update fills and OnDisable destroys.
				m_movieTexture = Instantiate (texture) as Texture2D;
				if (Application.isEditor) {
					DestroyImmediate (texture);
				} else {
					Destroy (texture);
				}
				texture = null;

				if (Application.platform == RuntimePlatform.Android) {
					NativeAndroidPlugin.resetSurfaceFlag ();
				}

				m_mPlay.mainTexture = m_movieTexture;			
				GetComponent<Renderer> ().material = m_mPlay;
				transform.localScale = originScale;
				if(isNewPlayer){
					// A newly registered player starts from 0. Otherwise the position saved in
					// OnDisable is used by the seek below.
					bvp.CurrentPosition = 0;
				}
                needUpdateVideoTexture = true;
                // Play only reaches the backend because needUpdateVideoTexture was set just above.
                // Before that line, it would be ignored.
                if (m_autoPlay &&(pState == PlayState.READY ||pState == PlayState.PLAYING))
                {
                    Play();
                }
				seekTo(bvp.CurrentPosition);

				if (Application.platform == RuntimePlatform.Android) {
					//renderer texture when the first frame is complete 
					Single<Timer>.instance().Fire (0.25f, () => {
						GetComponent<Renderer>().enabled =true;
					});
				} else {
					GetComponent<Renderer>().enabled = true;
				}
			}, isInitial);
        }
        #region Load Video
        /// <summary>
        /// Downloads url through the shared Ripple queue and reports start, progress, error and
        /// completion to the registered handler. It relies on urlMd5 having been computed for this
        /// URL by InitVideoPlayer. isinDownloadVideo blocks a second concurrent call. It is cleared
        /// on the early returns, in the completion callback and when OnDisable cancels.
        /// </summary>
        public void DownLoadVideo(string url)
        {
            if (isinDownloadVideo) return;
            isinDownloadVideo = true;
			string videoPath = Path.Combine(HiARFileUtil.getStreamingAssetsPath(), "Video");
			// The target folder is created before the URL and network checks, so it exists even
			// when the call returns early.
			if(!Directory.Exists(videoPath)) Directory.CreateDirectory(videoPath);
            if(loadVideoEventHandler != null){
                loadVideoEventHandler.OnLoadStart(url);
            }
            if(string.IsNullOrEmpty(url)){
                isinDownloadVideo = false;
                if(loadVideoEventHandler != null){
                    loadVideoEventHandler.OnLoadError(new Exception("url is null or empty"));
                }
                return;
            }
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                isinDownloadVideo = false;
                if(loadVideoEventHandler != null){
                    loadVideoEventHandler.OnLoadError(new Exception("Network unavaliable"));
                }
                return;
            }
            request = new Request(url, null);
			// TimeSpan(0,0,300) is 300 seconds, that is, five minutes.
			request.Timeout = new TimeSpan(0,0,300);
            request.OnComplete.Add ((Entry entry) =>
            {
                Request r = (Request)entry;
                if (r.error != null)
                {
                    if(loadVideoEventHandler != null){
                        loadVideoEventHandler.OnLoadError(r.error);
                    }
                }
                else
                {
					// On success, the temporary response file is copied to <md5>.mp4 in the Video
					// folder, recorded with updateVideoList and then deleted. The new path is
					// opened on the next Update.
					HiARFileUtil.saveByte(File.ReadAllBytes(r.responseFile), Path.Combine(videoPath, urlMd5+".mp4"));  
					HiARUtils.updateVideoList(urlMd5, url);
                    File.Delete(r.responseFile);
                    m_videoPath = Path.Combine(videoPath, urlMd5+".mp4");
                    needOpenVideo = true;
                    if(loadVideoEventHandler != null){
                        loadVideoEventHandler.OnLoadComplete();
                    }
                }
                isinDownloadVideo = false;

            });

            request.OnProgress.Add(delegate(Entry entry, float p)
            {
                if(loadVideoEventHandler != null){
                    loadVideoEventHandler.OnLoadProgress(p);
                }
            }
            );
            Single<Ripple.Operation.Queue>.instance().Add(request, false);
        }
        Request request = null;
        bool isinDownloadVideo = false;
        #endregion Load Video

        #region Native method call by plugin
                /// <summary>
                /// Passes the native plugin's prepared message on to the backend's Android handler.
                /// The three methods below do the same for error, completion and seek.
                /// </summary>
                void onMediaPlayerPrepared(string str)
        {
			bvp.onAndroidPrepared (str);
        }

        void onMediaPlayerError(string str)
        {
			bvp.onAndroidError (str);
        }

        void onMediaPlayerCompletion(string str)
        {
			bvp.onAndoridCompletion (str);
        }

        void onMediaPlayerSeekComplete(string str)
        {
			bvp.onAndoridSeekComplete (str);
        }
        #endregion Native method call by plugin

        #region Plugin Control API
        /// <summary>  
        /// 播放视频 
        /// </summary>  
        public override void Play()
        {
			// Ignored until an open has finished. Earlier calls neither reach the backend nor
			// change pState.
			if( bvp != null && needUpdateVideoTexture ){
				bvp.Play ();
                pState = PlayState.PLAYING;
			}    
        }

        /// <summary>
        /// 暂停视频
        /// </summary>
        public override void Pause()
        {
			if( bvp != null && needUpdateVideoTexture ){
				bvp.Pause ();
                pState = PlayState.PAUSE;
			}     
        }

        /// <summary>  
        /// 停止视频  
        /// </summary>  
        public override void Stop()
        {
			if( bvp != null && needUpdateVideoTexture ){
				bvp.Stop ();
                pState = PlayState.STOP;
			}
        }

        /// <summary>  
        /// 获取视频长度  
        /// </summary>  
        public override int getDuration()
        {
			// Returns 0 before the first open completes or when there is no backend, so 0 also
			// means not ready.
			if( bvp != null && needUpdateVideoTexture )
			{
				return bvp.getDuration ();
			}
            return 0;
        }

        /// <summary>  
        /// 获取当前播放位置  
        /// </summary>  
        public override int getCurrentPosition()
        {
			if( bvp != null && needUpdateVideoTexture )
			{
				return bvp.getCurrentPosition ();
			}
            return 0;
        }

        /// <summary>  
        /// 定位到指定播放位置  
        /// </summary>  
		public override void seekTo(int msec)
        {
			if( bvp != null && needUpdateVideoTexture )
			{
				bvp.seekTo (msec);
			}
        }

        /// <summary>  
        /// 播放全屏  
        /// </summary>  
        public override void playFullScreen()
        {
            // Looks up the parent Target once and caches it. Without one, the call does nothing;
            // with one, setting PlayFullScreen is the whole effect here.
            if (target == null)
            {
                target = GetComponentInParent<Target>();
            }
            if (target != null)
            {
                target.PlayFullScreen = true;
            }
        }

        /// <summary>  
        /// 恢复播放【退出全屏】  
        /// </summary>  
        public override void playOriginScale()
        {
            if (target == null)
            {
                target = GetComponentInParent<Target>();
            }
            if (target != null)
            {
                target.PlayFullScreen = false;
            }
        }
        #endregion Plugin Control API

        #region Virtual Method
		/// <summary>
		/// Empty hooks. OpenVideo assigns them to the backend's OnOpened and OnPrePared, which the
		/// Windows backend invokes during Open.
		/// </summary>
		public override void onOpened()
		{
            
        }

        public override void onPrepared()
        {
		 
        }
        #endregion Virtual Method
    }
}
