/*
 * Wraps one native video player for managed callers: the constructor asks HiARVpManager for a
 * native player and keeps its number in nativeID, and the finalizer hands that number back for
 * release. Every other method forwards nativeID to a static HiARVpManager import, so clip control,
 * frame copying and position queries all act on that one native player. CurrentID is a separate
 * number that callers store and read; nothing in this class uses it.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
namespace HIAR.SDK.Util
{
    public class DSVideoPlayer
    {
        /// <summary>
        /// Native player number from CreateDSVideoPlayer, which returns -1 when the native
        /// environment fails to initialise.
        /// </summary>
        private Int32 nativeID = -1;
        private Int32 currentID = -1;

        public Int32 CurrentID
        {
            get { return currentID; }
            set { currentID = value; }
        }

        public DSVideoPlayer()
        {
            nativeID = HiARVpManager.Instance.CreateDSVideoPlayer();
            Debug.Log("DSVideoPlayer " + nativeID + " Created...");
        }

        /// <summary>
        /// Runs when the collector finalises this object, so the native player lives until then;
        /// Close only closes the clip.
        /// </summary>
        ~DSVideoPlayer()
        {
            HiARVpManager.Instance.CloseDSVideoPlayer(nativeID);
            Debug.Log("DSVideoPlayer " + nativeID + " Released...");
        }

        public void Open(string video)
        {
            HiARVpManager.OpenClip(nativeID, video);
        }

        public void Close()
        {
            HiARVpManager.CloseClip(nativeID);
        }

        public void Play()
        {
            HiARVpManager.PlayClip(nativeID);
        }
        public void Pause()
        {
            HiARVpManager.PauseClip(nativeID);
        }
        public void Stop()
        {
            HiARVpManager.StopClip(nativeID);
        }
        public void Loop(bool loop)
        {
            HiARVpManager.SetLoop(nativeID, loop);
        }
        public void Mute(bool mute)
        {
            HiARVpManager.SetMute(nativeID, mute);
        }

        /// <summary>
        /// Returns -1 for a null array without touching native code; otherwise returns whatever
        /// GetCurrentImage reports.
        /// </summary>
        public Int32 GetFrame(Color32[] frame)
        {
            if (frame == null)
            {
                return -1;
            }

            // Pinned so the collector cannot move the array while native code writes into it. The
            // pin is released right after the call, also when the call throws.
            GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
            IntPtr target = handle.AddrOfPinnedObject();
            Int32 result;
            
            try
            {
                result = HiARVpManager.GetCurrentImage(nativeID, target);
            }
            finally
            {
                handle.Free();
            }
            return result;
        }

        public Int32 GetDimension(ref Int32 width, ref Int32 height)
        {
            return HiARVpManager.GetVideoWidthHeight(nativeID, ref width, ref height);
        }

        public Int32 GetDuration()
        {
            return HiARVpManager.GetDuration(nativeID);
        }
        public Int32 GetCurrentPosition()
        {
            return HiARVpManager.GetCurrentPosition(nativeID);
        }
        public void SetPosition(Int32 pos)
        {
            HiARVpManager.SetPosition(nativeID, pos);
        }

        /// <summary>
        /// The native side gets the delegate as a function pointer, so the caller must keep the
        /// delegate referenced for as long as the callback can fire.
        /// </summary>
        public Int32 SetPreparedNotifyCallBack(MulticastDelegate callbcak)
        {
            return HiARVpManager.SetPreparedNotifyCallBack(nativeID, callbcak);
        }
    }
}
