/*
 * Android backend that drives a native media player through NativeAndroidPlugin and gets frames
 * into a Unity texture by a render-thread plugin event. A full Open registers the instance in a
 * static table under a new index and gives native code that index together with the static
 * callback. When native code reports state 0 for the index, the entry is removed and, deferred
 * through the shared Timer, the stored ready delegate receives a 960x540 texture. After that,
 * UpdateTexture sends the texture's native id to the native renderer each frame.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections;
using Ripple.Operation;

namespace branerix
{
    public class VideoPlayerForAndroid : BasePlayer
    {
        /// <summary>
        /// Next callback index. pushPlayer increments it, so each full Open gets a fresh index.
        /// </summary>
        static int playerCount = 0;
        /// <summary>
        /// Maps callback indexes to instances so the static native callback can find its player.
        /// Indexes only increase and are never reused. Synchronized, since the native callback
        /// removes entries on its own thread.
        /// </summary>
        static Hashtable players = Hashtable.Synchronized (new Hashtable ());
        /// <summary>
        /// The ready delegate from the last full Open. videoStateCallback calls it once and then
        /// clears it.
        /// </summary>
        private System.Action<Texture2D> prepared;
        // Native code keeps the state callback, so the delegate must stay referenced.
        static readonly NativeAndroidPlugin.VideoStateCallback stateCallback = videoStateCallback;

        [DllImport("HiAR_Unity")]
        private static extern System.IntPtr GetRenderEventFunc();

		static int pushPlayer(VideoPlayerForAndroid player){
			int index = playerCount++;
			players.Add (index, player);
			return index;
		}

		static VideoPlayerForAndroid getPlayer(int index){
			if (players.ContainsKey (index)) {
				return players [index] as VideoPlayerForAndroid;
			}
			return null;
		}

		static void erasePlayer(int index){
			if (players.ContainsKey (index)) {
				players.Remove (index);
			}
		}
		
		/// <summary>
		/// Returned by Open: -1 before any Open, 0 after a full open, 1 after a reopen.
		/// </summary>
		private int isDoOpen = -1;
        public VideoPlayerForAndroid(VideoPlayer vp):base(vp)
        {
            // The native player is created as soon as VideoPlayer.Awake builds this backend,
            // before any Open.
            NativeAndroidPlugin.createMediaPlayer();
        }
        public override int Play()
        {
            NativeAndroidPlugin.start();  
            return 0;
        }
        public override int Pause()
        {
            NativeAndroidPlugin.pause();
            return 0;
        }
        public override int Stop()
        {
            NativeAndroidPlugin.stop();
            return 0;
        }
        public override int Open(string resource,System.Action<Texture2D> ready,bool isNewPlayer)
        {
			// Full open: reset, set the source and looping, register the callback, then prepare
			// asynchronously. ready fires later from videoStateCallback. With an empty resource,
			// the reset and source steps are skipped, but registration and prepare still run.
			if (isNewPlayer) {
				prepared = ready;
				if (resource != null && resource.Length > 0) {
					NativeAndroidPlugin.reset ();
					setDataSource (resource);
					setLooping (m_loop);
				}
				NativeAndroidPlugin.setVideoCallback (pushPlayer(this), stateCallback);
				prepareAsync ();
				isDoOpen = 0;
			} else {
                isDoOpen = 1;//阻止第二次Open时设置Texture
                // The native player is left as it is, and ready gets a new 960x540 RGBA32 texture
                // synchronously.
                m_movieTexture = new Texture2D (960, 540, TextureFormat.RGBA32, false);
				ready.Invoke (m_movieTexture);
			}
            return isDoOpen;
        }
        public override int Close()
        {
            NativeAndroidPlugin.release();
            return 0;
		}				
        public void setDataSource(string VideoPath)
        {
            NativeAndroidPlugin.setDataSource(VideoPath);
        }
        public override int prepareAsync()
        {
            NativeAndroidPlugin.prepareAsync();
            return 0;
        }
        /// <summary>
        /// Also calls prepareAsync; there is no blocking prepare on this path.
        /// </summary>
        public override int prepare()
        {
            NativeAndroidPlugin.prepareAsync();
            return 0;
        }
        public void setLooping(bool isLoop)
        {
            NativeAndroidPlugin.setLooping(isLoop);
        }

        public override void seekTo(int msec)
        {
            NativeAndroidPlugin.seekTo(msec);
        }
		public override int getCurrentPosition(){
			return NativeAndroidPlugin.getCurrentPosition ();
		}
		public override int getDuration(){
			return NativeAndroidPlugin.getDuration ();
		}
		public void Release()
        {
            NativeAndroidPlugin.release();
        }

        public bool isMediaPlaying()
        {
            return NativeAndroidPlugin.isPlaying();
        }

		/// <summary>
		/// No pixels are written on the CPU. The texture's native pointer, converted with ToInt32,
		/// goes as the event id to the render callback returned by GetRenderEventFunc.
		/// </summary>
		public override int UpdateTexture(Texture2D texture){
			if (texture != null) {
				int texId = texture.GetNativeTexturePtr ().ToInt32 ();
				GL.IssuePluginEvent (GetRenderEventFunc(), texId);
			}
			return 0;
		}

		public override void CopyVideoFileToPlatform (string path){
			string destinationPath = path;
			int type = GetVideoType (path);
			if( type  == 0){//同文件
				destinationPath = System.IO.Path.Combine (Application.temporaryCachePath, destinationPath);//暂时先全部copy
			}
			string sourcePath = Application.streamingAssetsPath;
			if(!System.IO.File.Exists(destinationPath))
			{
				string filepath = System.IO.Path.Combine(sourcePath, path); 
				WWW www = new WWW(filepath);
				while (!www.isDone){}
				if (!string.IsNullOrEmpty(www.error))  {
					LogUtil.LogError("CopyVideoFileToPlatform " + filepath + ": " + www.error);
					www.Dispose();
					return;
				}
				System.IO.File.WriteAllBytes(destinationPath, www.bytes); 
				www.Dispose();
			}
		
		}
        /// <summary>
        /// Static so native code can keep it, and it finds the player by the index from pushPlayer.
        /// Only state 0 is handled. The entry is erased first, so a repeated report for the same
        /// index returns early. The work is then deferred through the shared Timer with zero delay
        /// rather than done inside the native call.
        /// </summary>
        public static void videoStateCallback(int index,int state)
        {
            if (state == 0)
            {
                VideoPlayerForAndroid player = getPlayer(index);
                if (player == null) return;
                erasePlayer(index);
                Single<Timer>.instance().Fire (0.0f, () => {
                    if(player.prepared!=null){
                        player.m_movieTexture = new Texture2D (960, 540, TextureFormat.RGBA32, false);
                        player.prepared.Invoke(player.m_movieTexture);
						// Resets _MainTex offset to (0,0) and scale to (1,1), so the frame maps
						// without any flip.
						player.m_videoPlayer.PlayMaterial.SetTextureOffset("_MainTex", new Vector2(0.0f,0.0f));
						player.m_videoPlayer.PlayMaterial.SetTextureScale("_MainTex", new Vector2(1.0f,1.0f));
                        player.prepared = null;
                    }else{
                        Debug.Log("HIARSDK videoStateCallback prepared == null");
                    }
                });
            }
            return;
        }
    }
 
}
