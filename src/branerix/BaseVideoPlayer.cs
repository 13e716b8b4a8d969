/*
 * Abstract MonoBehaviour contract for a video player component: play, pause and stop, duration and
 * position queries, seeking in milliseconds, full-screen versus original-scale display, and
 * handlers for the opened and prepared events.
 */
using UnityEngine;

namespace branerix
{
    public abstract class BaseVideoPlayer : MonoBehaviour {

        protected BaseVideoPlayer()
        {

        }

        public abstract void Play();

        public abstract void Pause();

        public abstract void Stop();

        public abstract int getDuration();

        public abstract int getCurrentPosition();

        public abstract void seekTo(int msec);

        public abstract void playFullScreen();

        public abstract void playOriginScale();


        public abstract void onOpened();

        public abstract void onPrepared();
    }
}
