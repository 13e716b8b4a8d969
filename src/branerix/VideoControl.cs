/*
 * Lazily created singleton that tracks video players in a list, and takes a lock on that list for
 * every access. AddVideoPlayer keeps at most one entry: a player not yet listed replaces whatever
 * was there and returns true, while one already listed leaves the list unchanged and returns
 * false. getIndex therefore returns 0 for the current player and -1 for any other.
 */
using System.Collections.Generic;
using UnityEngine;

namespace branerix
{
    public class VideoControl
    {
        static VideoControl instance;
        public static VideoControl getInstance() {
            if (instance == null) {
                instance = new VideoControl();
            }
            return instance;
        }

        List<VideoPlayer> videoplayerList = new List<VideoPlayer>();


        public int getVideoListCount() 
        {
            lock (videoplayerList)
            {
                return videoplayerList.Count;
            }

        }

        public int getIndex(VideoPlayer player) {

            lock (videoplayerList)
            {
                return videoplayerList.IndexOf(player);

            }

        }

        public bool AddVideoPlayer(VideoPlayer player)
        {
            lock (videoplayerList)
            {
                bool result = false;
                
                if (!videoplayerList.Contains(player))
                {
                    // Clearing before inserting means only the most recently added player is ever
                    // listed.
                    videoplayerList.Clear();
                    videoplayerList.Insert(0, player);
                    result = true;
                }

                return result;
            }
        }

        public void RemovePlayer(VideoPlayer player) 
        {
            lock (videoplayerList) 
            {
                // A player that is not in the list is ignored.
                if (videoplayerList.Contains(player))
                {
                    videoplayerList.Remove(player);
                }
            }
        }

        public void RemoveAllPlayer() {

            lock (videoplayerList)
            {
                videoplayerList.Clear();
            }
        }

    }
}
