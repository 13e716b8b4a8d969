/*
 * Abstract base for a video backend that is owned by a VideoPlayer. Subclasses implement opening,
 * closing, play, pause, stop and texture updates, and receive the owning player through the
 * constructor. The opened and prepared callbacks are stored in protected fields and exposed as
 * properties so that a subclass can invoke them. The virtual members default to 0, false or doing
 * nothing, so a subclass overrides only what its platform supports; the Android-named callbacks
 * are grouped in their own region.
 */
using System;
using UnityEngine;

namespace branerix
{
	public abstract class BasePlayer
	{
		public abstract int Play ();

		public abstract int Stop ();
		public abstract int Pause ();


		private int currentPosition = 0;


		/// <summary>
		/// The ready callback receives a Texture2D; isNewPlayer is passed through to the subclass
		/// unchanged.
		/// </summary>
		public abstract int Open (string resource, Action<Texture2D> ready, bool isNewPlayer);


		public abstract int Close ();

		public abstract int UpdateTexture (Texture2D texture);


		protected Action onOpened = null;
		protected Action onPrepared = null;

		public Action OnOpened {
			set{ onOpened = value; }
			get{ return onOpened; }
		}

		public Action OnPrePared {
			set{ onPrepared = value; }
			get{ return onPrepared; }
		}

		public int CurrentPosition {
			set{ currentPosition = value; }
			get{ return currentPosition; }
		}
		protected Texture2D m_movieTexture;
		public Texture2D MovieTexture {

			get {
				return m_movieTexture;
			}
		}


		protected bool m_loop;

		public virtual bool Loop {
			set{ m_loop = value; }
			get{ return m_loop; }
		}

		protected VideoPlayer m_videoPlayer;

		/// <summary>
		/// Keeps the owning VideoPlayer so that subclasses can reach it through m_videoPlayer.
		/// </summary>
		public BasePlayer (VideoPlayer vp) {

			m_videoPlayer = vp;
		
		}

		public int GetVideoType (String path)
		{
			LogUtil.Log ("getVideoType------------" + path);

			if (path == null || path.Equals (""))
				return 2;
			else if (path.StartsWith ("http://", StringComparison.CurrentCultureIgnoreCase))
				return 1;
			else if (!(path.StartsWith ("://"))) {
				
				return 0;
			} else {
				return 2;
			}



		}

		/// <summary>
		/// Default implementations report 0 for duration and position and ignore seeks, until a
		/// subclass overrides them.
		/// </summary>
		public virtual int getDuration(){ 

			return 0;
		}

		public virtual int getCurrentPosition(){ 

			return 0;
		
		}
		public virtual void seekTo(int msec) {
			
		}

		public virtual void CopyVideoFileToPlatform (String path) {
			
		}

		public virtual bool IsNeedBindingTextureId() {

			return false;
		}

		#region Android functions 
		public virtual int prepare () {
			return 0;
		}

		public virtual int prepareAsync () {
			return 0;
		}

		public virtual void onAndroidPrepared(String str) {
			
		}

		public virtual bool onAndroidError (String msg) {

			return false;
		}

		public virtual void onAndoridCompletion (String str) {

			
		}

		public virtual void onAndoridSeekComplete (String str) {

			
		}

		#endregion

	}

}
