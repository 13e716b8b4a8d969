/*
 * Chooses the backend class from Application.platform: Android, Windows player or editor, iPhone,
 * and macOS player or editor each get their own class. Any other platform gets null, which callers
 * must check.
 */
using UnityEngine;
using Ripple.Operation;

namespace branerix
{
	public class VideoPlayerFactory
	{
		public static BasePlayer create(VideoPlayer player){
			BasePlayer basePlayer = null;
			if (Application.platform == RuntimePlatform.Android) {
				basePlayer = new VideoPlayerForAndroid (player);
			} else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
				basePlayer = new VideoPlayerForWindows (player);
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				basePlayer = new VideoPlayerForiOS (player);
			} else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
				basePlayer = new VideoPlayerForMac (player);
			}
			return basePlayer;
		}
	}
}
