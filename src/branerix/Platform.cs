using UnityEngine;

namespace branerix
{
	public class Platform
	{
		public Platform ()
		{
		}

		/// <summary>
		/// Prefix for local file addresses; Windows needs a third slash before the drive letter.
		/// </summary>
		public static string PlatformPath () {

			string prefix = "file://";

			if (Application.platform == RuntimePlatform.WindowsPlayer
				|| Application.platform == RuntimePlatform.WindowsEditor) {
				prefix = "file:///";
			}
			return prefix;
		}


	}
}
