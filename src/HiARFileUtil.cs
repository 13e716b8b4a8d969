using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

public static class HiARFileUtil
{
    public static void saveByte(byte[] data, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    public static void deleteFile(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// Unpacks the first file of the zip archive into targetFile.
    /// </summary>
    public static void DecompressFile(string zipFile, string targetFile)
    {
        using (ZipFile zip = new ZipFile(zipFile))
        {
            foreach (ZipEntry entry in zip)
            {
                if (!entry.IsFile)
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                using (Stream input = zip.GetInputStream(entry))
                using (FileStream output = File.Create(targetFile))
                {
                    input.CopyTo(output);
                }
                return;
            }
        }
        LogUtil.LogError("No file in " + zipFile);
    }

    /// <summary>
    /// "assets/models/box.prefab" gives "box".
    /// </summary>
    public static string getPrefabName(string assetName)
    {
        return Path.GetFileNameWithoutExtension(assetName);
    }

    /// <summary>
    /// The resource_type that cloud content for this platform carries.
    /// </summary>
    public static string getPlatformName()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "android";
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                return "mac";
            default:
                return "windows";
        }
    }

    /// <summary>
    /// Where downloaded content is kept: the streaming assets on desktops, the writable data
    /// folder on phones.
    /// </summary>
    public static string getStreamingAssetsPath()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            return Application.persistentDataPath;
        return Application.streamingAssetsPath;
    }
}
