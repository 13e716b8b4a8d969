/*
 * Binds the HiARDSVC native video library and manages its players through one shared instance. The
 * native environment is initialised lazily by the first CreateDSVideoPlayer call, and native
 * players are created and released under syncRoot. The clip-control imports are public and take
 * the native player number directly, which is how DSVideoPlayer drives its player. Separately,
 * callers take random IDs from CreateVideoPlayerID while sharing the one DSVideoPlayer from
 * CreateSingleDSVideoPlayer; releasing the last ID drops that player. The finalizer drops the
 * shared player and releases the environment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace HIAR.SDK.Util
{
    public sealed class HiARVpManager
    {
        private const string Libray = "HiARDSVC";

        /// <summary>
        /// I1 reads the native boolean result as a single byte.
        /// </summary>
        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool InitEnviroment();

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool ReleaseEnviroment();

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        private static extern int CreatePlayer();

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReleasePlayer(Int32 playerId);

        /// <summary>
        /// CharSet.Unicode passes the clip path as a UTF-16 string.
        /// </summary>
        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void OpenClip(Int32 playerId, String szFile);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetDuration(Int32 playerId);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetCurrentPosition(Int32 playerId);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseClip(Int32 playerId);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PlayClip(Int32 playerId);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void PauseClip(Int32 playerId);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopClip(Int32 playerId);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLoop(Int32 playerId, Boolean loop);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMute(Int32 playerId, Boolean mute);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPosition(Int32 playerId, Int32 pos);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetCurrentImage(Int32 playerId, IntPtr pic);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 GetVideoWidthHeight(Int32 playerId, ref Int32 width, ref Int32 height);

        [DllImport(Libray, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 SetPreparedNotifyCallBack(Int32 playerId, MulticastDelegate callback);

        /// <summary>
        /// Set once InitEnviroment succeeds; read without the lock before each player creation.
        /// </summary>
        private bool inited = false;
        /// <summary>
        /// The one player shared through CreateSingleDSVideoPlayer; null until first requested and
        /// again after ReleaseSingleDSVideoPlayer.
        /// </summary>
        private DSVideoPlayer videoInstance = null;
        /// <summary>
        /// IDs handed out by CreateVideoPlayerID; when this list becomes empty the shared player is
        /// dropped.
        /// </summary>
        private List<Int32> dsVideoPlayerList = new List<Int32>();

        private static readonly HiARVpManager instance = new HiARVpManager();

        private static object syncRoot = new object();

        private HiARVpManager()
        {
        }

        /// <summary>
        /// On finalisation the shared player is dropped before the native environment is released.
        /// </summary>
        ~HiARVpManager()
        {
            if (videoInstance != null)
            {
                ReleaseSingleDSVideoPlayer();
            }
            ReleaseEnviroment();
            inited = false;
        }

        public static HiARVpManager Instance
        {
            get
            {
                return instance;
            }
        }

        public bool Inited
        {
            get
            {
                return inited;
            }
        }

        /// <summary>
        /// Initialises the native environment on first use and returns -1 if that fails; otherwise
        /// returns the number CreatePlayer gives, which DSVideoPlayer keeps as nativeID.
        /// </summary>
        public Int32 CreateDSVideoPlayer()
        {
            Int32  playerID = -1;
            if (!inited)
            {
                inited = InitVideoPlayer();
                if (!inited)
                    return playerID;

            }
            lock (syncRoot)
            {
                playerID = CreatePlayer();
            }

            return playerID;
        }

        public void CloseDSVideoPlayer(Int32 playerId)
        {
            lock (syncRoot)
            {
                ReleasePlayer(playerId);
            }
        }

        /// <summary>
        /// Draws random numbers in [0, Int32.MaxValue) until one is not already in the list,
        /// records it and returns it. For example, if 7 is drawn while 7 is held, the loop draws
        /// again.
        /// </summary>
        public Int32 CreateVideoPlayerID()
        {            
            Boolean idTaken = true;
            Int32 id = -1;
            lock (syncRoot)
            {
                while (idTaken)
                {
                    idTaken = false;
                    Int32 newId = UnityEngine.Random.Range(0, Int32.MaxValue);
                    if (dsVideoPlayerList.Contains(newId))
                    {
                        idTaken = true;
                    }
                    id = newId;
                }
                dsVideoPlayerList.Add(id);
            }
            return id;
        }
        
        /// <summary>
        /// Returns the existing shared player if there is one; otherwise builds a DSVideoPlayer,
        /// whose constructor creates the native player.
        /// </summary>
        public DSVideoPlayer CreateSingleDSVideoPlayer()
        {
            if (videoInstance != null)
                return videoInstance;
            lock (syncRoot)
            {
                videoInstance = new DSVideoPlayer();
            }
            return videoInstance;
        }

        /// <summary>
        /// Releasing an unknown ID is ignored, but the emptiness check still runs: with IDs 12 and
        /// 34 held, releasing 12 keeps the shared player and releasing 34 drops it.
        /// </summary>
        public void ReleaseVideoPlayerID(Int32 id)
        {
            lock (syncRoot)
            {
                if (dsVideoPlayerList.Contains(id))
                {
                    dsVideoPlayerList.Remove(id);
                }
                if (!(dsVideoPlayerList.Count > 0))
                {
                    ReleaseSingleDSVideoPlayer();
                }
            }
        }

        private bool InitVideoPlayer()
        {
            if (inited)
                return true;
            else
            {
                lock (syncRoot)
                {
                    inited = InitEnviroment();
                }
                return inited;
            }
        }

        /// <summary>
        /// Clearing the reference and forcing a collection makes the old DSVideoPlayer collectable,
        /// so its finalizer can release the native player. The ID list is cleared with it.
        /// </summary>
        private void ReleaseSingleDSVideoPlayer()
        {
            lock (syncRoot)
            {
                if (videoInstance != null)
                {
                    videoInstance = null;
                    dsVideoPlayerList.Clear();
                    System.GC.Collect();
                }
            }
        }
    }
}
