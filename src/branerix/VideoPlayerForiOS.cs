/*
 * Plays video through native entry points linked into the app, copying decoded frames into a Unity
 * Texture2D. Open stores the instance in a static Hashtable under a counter index, and
 * video_texture_open carries that index to native code. When the video is ready, native code calls
 * the static onVideoReady with the index and size; that method finds and removes the instance and
 * creates a BGRA32 texture. textureCreated sizes the frame buffer, configures the material, hands
 * the texture to the ready action and copies the first frame. Each UpdateTexture call then pulls
 * the current frame, and the playback controls go straight to the native handle.
 */
using System;
using UnityEngine;
using System.Collections;
using Ripple.Operation;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace branerix
{
	public class VideoPlayerForiOS : BasePlayer
	{
		/// <summary>
		/// "__Internal" makes Unity resolve these entry points from native code linked into the app
		/// itself.
		/// </summary>
		public const string LibraryName = "__Internal";
		// static
		static int playerCount = 0;
		/// <summary>
		/// Lets a static native callback find its player from the int index; entries are added by
		/// Open and removed by the ready callback or a refused open.
		/// </summary>
		static Hashtable players = new Hashtable();
		/// <summary>
		/// Destination for each native frame copy, holding four bytes per BGRA32 pixel, allocated
		/// in textureCreated.
		/// </summary>
		private byte[] buffer = null;
		private Texture2D texture;

		/// <summary>
		/// Native ready signature: the index passed to open, then the frame width and height.
		/// </summary>
		private delegate void Callback(int self, int width, int height, IntPtr texId);

		private delegate void CompleteCallback(int self, IntPtr ptr);

		// Native code keeps the ready callback after video_texture_open returns, so the delegate
		// must stay referenced.
		private static readonly Callback readyCallback = onVideoReady;

		[DllImport("__Internal", EntryPoint = "video_texture_init")]
		static extern IntPtr video_texture_init();

		[DllImport("__Internal", EntryPoint = "video_texture_destroy")]
		static extern void video_texture_destroy(IntPtr ptr);

		[DllImport("__Internal", EntryPoint = "video_texture_open")]
		static extern bool video_texture_open(int self, IntPtr ptr, string path, bool create_texture, Callback callback);

		[DllImport("__Internal", EntryPoint = "video_texture_frame_update")]
		static extern void video_texture_frame_update(IntPtr ptr);

        [DllImport("__Internal", EntryPoint = "video_texture_frame_update2")]
		static extern void video_texture_frame_update2(IntPtr ptr, IntPtr buffer);

        [DllImport("__Internal", EntryPoint = "video_texture_get_duration")]
		static extern int video_texture_get_duration(IntPtr ptr);

        [DllImport("__Internal", EntryPoint = "video_texture_get_current_time")]
		static extern int video_texture_get_current_time(IntPtr ptr);

        [DllImport("__Internal", EntryPoint = "video_texture_seek")]
		static extern void video_texture_seek(IntPtr ptr, int time);

        [DllImport("__Internal", EntryPoint = "video_texture_play")]
		static extern void video_texture_play(IntPtr ptr);

        [DllImport("__Internal", EntryPoint = "video_texture_pause")]
		static extern void video_texture_pause(IntPtr ptr);

        [DllImport("__Internal", EntryPoint = "video_texture_stop")]
		static extern void video_texture_stop(IntPtr ptr);

        [DllImport("__Internal", EntryPoint = "video_texture_close")]
		static extern void video_texture_close(IntPtr ptr);

		[DllImport("__Internal", EntryPoint = "video_texture_set_loop")]
		static extern void video_texture_set_loop(IntPtr ptr, bool loop);
        
		[DllImport("__Internal", EntryPoint = "video_texture_set_event")]
		static extern void video_texture_set_event(IntPtr ptr, CompleteCallback callback);

		/// <summary>
		/// AOT builds need this attribute to pass the static method to native code. Fire with a
		/// delay of 0 queues the lookup and the texture creation instead of running them inside the
		/// native call.
		/// </summary>
		[MonoPInvokeCallback(typeof(Callback))]
		private static void onVideoReady(int self, int width, int height, IntPtr texId)
		{
			Ripple.Operation.Single<Timer>.instance().Fire(0,delegate {
				VideoPlayerForiOS player = getPlayer(self);
				// Removing the entry drops the Hashtable's reference once the native side has
				// answered for this index.
				erasePlayer(self);
				// Kept for Open with isNewPlayer false, which reuses this size for a fresh
				// texture.
				player.videoWidth = width;
				player.videoHeight = height;
				var texture = new Texture2D(width, height, TextureFormat.BGRA32, false);
				player.textureCreated(texture);
				
			});
		}

		/// <summary>
		/// Forwards completion for this index to videoComplete via a zero-delay Fire.
		/// </summary>
		[MonoPInvokeCallback(typeof(CompleteCallback))]
		private static void onVideoComplete(int self, IntPtr ptr)
		{
			Ripple.Operation.Single<Timer>.instance().Fire(0,delegate {
				VideoPlayerForiOS player = getPlayer(self);
				player.videoComplete();
			});
			LogUtil.Log("Video Colplete");
		}

		private static int pushPlayer(VideoPlayerForiOS player)
		{
			// Indices count up from 0 and are not reissued, so each open gets its own key.
			int index = playerCount++;
			players.Add(index, player);
			return index;
		}

		/// <summary>
		/// Yields null when the index is absent, either never pushed or already erased.
		/// </summary>
		private static VideoPlayerForiOS getPlayer(int index)
		{
			if (players.ContainsKey(index))
			{
				return players[index] as VideoPlayerForiOS;
			}
			return null;
		}

		public override bool Loop
		{
			get { return base.Loop; }
			set
			{
				// Sends the flag to the native player before storing it in the base.
				video_texture_set_loop(nativePtr, value);
				base.Loop = value;
			}
		}

		private static void erasePlayer(int index)
		{
			if (players.ContainsKey(index))
			{
				players.Remove(index);
			}
		}

		// static end

		private int videoWidth = -1;

		private int videoHeight = -1;

		/// <summary>
		/// Set while a native open awaits its ready callback; Open refuses new work, returning 0,
		/// until it clears.
		/// </summary>
		private bool progressing = false;

		/// <summary>
		/// Handle from video_texture_init that every native call takes; the finalizer destroys it.
		/// </summary>
		private IntPtr nativePtr;

		private string path;

		/// <summary>
		/// Ready action from Open, run once by textureCreated and then set to null.
		/// </summary>
		private System.Action<Texture2D> callback;

		public string Path
		{
			get
			{
				return path;
			}
		}

		public VideoPlayerForiOS(VideoPlayer vp) : base(vp)
		{
			nativePtr = video_texture_init();
		}

		/// <summary>
		/// Destroys the native handle when the object is finalized.
		/// </summary>
		~VideoPlayerForiOS()
		{
			video_texture_destroy(nativePtr);
			
		}

		public override int Play()
		{
			video_texture_play(nativePtr);
			return 0;
		}

		public override int Stop()
		{
			video_texture_stop(nativePtr);
			return 0;
		}

		public override int Pause()
		{
			video_texture_pause(nativePtr);
			return 0;
		}

		/// <summary>
		/// Returns 0 if an open is pending or resource is only whitespace, and 1 in all other
		/// cases, a refused native open included. A null resource throws at Trim. When isNewPlayer
		/// is false, ready gets a new texture built from the stored width and height, without a
		/// native open.
		/// </summary>
		public override int Open(string resource, System.Action<Texture2D> ready, bool isNewPlayer)
		{
			if (progressing) return 0;
			if (resource.Trim().Length == 0)
			{
				return 0;
			}
			if (isNewPlayer)
			{
				callback = ready;
				path = resource;
				progressing = true;
				// The native open is asynchronous; the texture arrives later through onVideoReady.
				// A refused open frees the handle, so a later open can run.
				int self = pushPlayer(this);
				if (!video_texture_open(self, nativePtr, resource, false, readyCallback))
				{
					erasePlayer(self);
					progressing = false;
				}
				// Called even when video_texture_open returned false.
				OnOpened();
			}
			else
			{
				// Until some onVideoReady has run, videoWidth and videoHeight are both -1 here.
				texture = new Texture2D(videoWidth, videoHeight, TextureFormat.BGRA32, false);
				ready(texture);
				// Hides the renderer for 0.25 seconds, then the coroutine turns it back on.
				m_videoPlayer.GetComponent<Renderer>().enabled = false;
				m_videoPlayer.StartCoroutine(waitFor(0.25f,delegate{
					m_videoPlayer.GetComponent<Renderer>().enabled = true;
				}));
			}

			return 1;
		}

		public override int Close()
		{
			video_texture_close(nativePtr);
			return 0;
		}

		/// <summary>
		/// Reached from onVideoReady's deferred delegate. buffer is sized first so UpdateTexture
		/// has room: a 640x480 frame needs 640*480*4 = 1,228,800 bytes.
		/// </summary>
		private void textureCreated(Texture2D texture)
		{
			this.buffer = new byte[texture.width * texture.height * 4];
			progressing = false;
			this.texture = texture;
			// The material gets _FlipX 1, offset (0,0) and scale (1,1) before callback runs, so
			// code in callback already sees these settings.
			m_videoPlayer.PlayMaterial.SetFloat("_FlipX", 1);
			m_videoPlayer.PlayMaterial.SetTextureOffset("_MainTex", new Vector2(0, 0));
			m_videoPlayer.PlayMaterial.SetTextureScale("_MainTex", new Vector2(1, 1));
			callback(texture);
			callback = null;
			// Fills the texture with the first frame, after the ready action has received it.
			UpdateTexture(texture);
			
			// Marks the video as prepared in the base class.
			OnPrePared();
			
		}

		private void videoComplete()
		{
		}

		/// <summary>
		/// Returns -1 when texture is null. Otherwise it pins buffer, lets native code write the
		/// frame at that fixed address, loads the bytes into texture, uploads them with Apply,
		/// unpins and returns 0. The texture must match the buffer's width, height and BGRA32
		/// layout.
		/// </summary>
		public override int UpdateTexture(Texture2D texture)
		{
			if (texture == null) return -1;
			
			GCHandle bufferHandle = GCHandle.Alloc(this.buffer, GCHandleType.Pinned);
				
			video_texture_frame_update2(nativePtr, bufferHandle.AddrOfPinnedObject());
			texture.LoadRawTextureData(buffer);
			texture.Apply();
			bufferHandle.Free();

			return 0;
		}

		public override void seekTo(int msec)
		{
			// Hands the position straight to the native seek.
			video_texture_seek(nativePtr, msec);
		}

		public override int getDuration()
		{
			return video_texture_get_duration(nativePtr);
		}

		public override int getCurrentPosition()
		{
			return video_texture_get_current_time(nativePtr);
		}

		/// <summary>
		/// Waits sec seconds, scaled by Time.timeScale, before invoking action.
		/// </summary>
		IEnumerator waitFor(float sec,System.Action action){
			yield return new WaitForSeconds(sec);
			action();
		}

		
	}
}
