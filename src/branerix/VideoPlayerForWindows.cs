/*
 * Windows backend that wraps a DSVideoPlayer and a player id obtained from HiARVpManager, and
 * copies each frame on the CPU. A full Open loads the clip, reads its size, sizes a texture and a
 * Color32 buffer to match, and hands over the texture cleared to black. After that, UpdateTexture
 * has GetFrame fill the buffer and uploads it with SetPixels32 and Apply. Most methods return 1 or
 * 0, or do nothing, when no player was created.
 */
using UnityEngine;
using HIAR.SDK.Util;
using System;

namespace branerix
{
	public class VideoPlayerForWindows:BasePlayer
	{
		private DSVideoPlayer player = null;
		private Color32[] m_frameData = null;
        private int m_videoWidth = 0;
		private int m_videoHeight = 0;
        private int m_videoPlayerId = -1;
		// Native code keeps the prepared callback, so the delegate must stay referenced.
		private DelegateOnPrepared OnVideoPrpared;
		public VideoPlayerForWindows (VideoPlayer vp):base(vp){
			player = HiARVpManager.Instance.CreateSingleDSVideoPlayer ();
            m_videoPlayerId = HiARVpManager.Instance.CreateVideoPlayerID();
			OnVideoPrpared = new DelegateOnPrepared (OnVideoPrepared);   
			player.SetPreparedNotifyCallBack (OnVideoPrpared);
		}
		/// <summary>
		/// The id goes back to HiARVpManager only when this object is finalized; Close does not
		/// return it.
		/// </summary>
		~VideoPlayerForWindows(){
            HiARVpManager.Instance.ReleaseVideoPlayerID(m_videoPlayerId);
		}
        public override int Play()
        {
			if (player == null)
				return 1;
			// A non-looping clip whose position equals its duration is stopped before Play is
			// called.
			if (!m_loop) {
				if (getCurrentPosition () == getDuration ()) {
					player.Stop ();
				}
			}
			player.Play ();
            return 0;
		}
        public override int Stop()
        {
			if (player == null)
				return 1;
            player.Stop();
            return 0;
        }

		public override int Pause(){
			if (player == null)
				return 1;
			player.Pause();
			return 0;
		}
			 
        public override int Open(string resource,System.Action<Texture2D> prepareTexture,bool isNewPlayer)
		{
			// Reopen without reloading: a new texture at the size from the last full open (0x0
			// after Close), with the same settings, is handed over at once.
			if (!isNewPlayer) {
				m_movieTexture = new Texture2D (m_videoWidth, m_videoHeight, TextureFormat.ARGB32, false);
				m_movieTexture.hideFlags = HideFlags.HideAndDontSave;
                m_movieTexture.filterMode = FilterMode.Bilinear;
                m_movieTexture.wrapMode = TextureWrapMode.Clamp;//纹理边缘像素重复
                m_movieTexture.anisoLevel = 1;//各项异性
				prepareTexture.Invoke (m_movieTexture);
				return 1;
			}
			// Invoked before the null check, so OnOpened runs even when no player exists.
			OnOpened.Invoke ();
			if (player == null)
				return 1;
			player.CurrentID = m_videoPlayerId;
            player.Open(resource);
            player.Loop(m_loop);
			player.GetDimension (ref m_videoWidth ,ref m_videoHeight);
			// A size of zero or less ends the open with 1 before any texture is handed over, so
			// VideoPlayer's open callback never runs and nothing is shown.
			if(m_videoWidth <= 0 || m_videoHeight <=0)
				return 1;
			// The texture and the frame buffer are kept across opens of clips of the same size.
			if (m_movieTexture == null || m_movieTexture.width != m_videoWidth || m_movieTexture.height != m_videoHeight)
				m_movieTexture = new Texture2D (m_videoWidth, m_videoHeight, TextureFormat.ARGB32, false);
			if (m_frameData == null || m_frameData.Length != m_videoWidth * m_videoHeight)
				m_frameData = new Color32[m_videoWidth * m_videoHeight];

			m_movieTexture.hideFlags = HideFlags.HideAndDontSave;
            m_movieTexture.filterMode = FilterMode.Bilinear;
            m_movieTexture.wrapMode = TextureWrapMode.Clamp;
            m_movieTexture.anisoLevel = 1;
            Color32 black = new Color32(0, 0, 0, 255);
			// Fills the buffer with opaque black and uploads it, so the first frame shown is black
			// rather than leftover pixels.
			for (int index = 0; index < m_frameData.Length; index++)
				m_frameData [index] = black;
			m_movieTexture.SetPixels32 (m_frameData);
			m_movieTexture.Apply ();
			prepareTexture.Invoke(m_movieTexture);
			// Scale (-1,-1) with offset (1,1) flips both axes. For example, u=0.25 samples
			// 0.25*-1+1 = 0.75.
			m_videoPlayer.PlayMaterial.SetTextureScale("_MainTex", new Vector2(-1.0f,-1.0f));
			m_videoPlayer.PlayMaterial.SetTextureOffset("_MainTex", new Vector2(1.0f,1.0f));
			OnPrePared.Invoke();
			return 0;
        }
        public override int Close()
        {
			if (player == null)
				return 1;
			player.Close ();
			m_movieTexture = null;
			m_frameData = null;
			m_videoWidth = 0;
			m_videoHeight = 0;   
		    return 0;
        }

        public override int UpdateTexture(Texture2D texture)
        {
			if (player == null)
				return 1;
			// GetFrame writes into m_frameData, which only a full Open allocates. A negative
			// result leaves the texture unchanged and returns 1.
			if (player.GetFrame (m_frameData) < 0)		
				return 1;
			if (texture == null)
				return 1;
			texture.SetPixels32 (m_frameData);
            texture.Apply();
            return 0;
        }
		public override int getDuration(){
			if (player == null)
				return 0;
			return player.GetDuration ();
		}
		public override int getCurrentPosition(){
			if (player == null)
				return 0;
			return player.GetCurrentPosition ();
		}
		public override void seekTo(int msec){
			if (player == null)
				return;
			player.SetPosition (msec);
		}
		/// <summary>
		/// Empty target of the prepared callback registered in the constructor.
		/// </summary>
		private void OnVideoPrepared(int msg){
	
		}

		private delegate void DelegateOnPrepared(int msg);
	}
}
