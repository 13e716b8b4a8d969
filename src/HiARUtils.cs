/*
 * Helpers shared by the SDK: a version check against the native engine, a left-to-right mirror of
 * a texture, an MD5 hex digest, and two small lookup lists kept as tab-separated text files in the
 * persistent data folder. needUpdateVideo reads the video list and updateVideoList writes it,
 * while the U3D list is only written here. Each list line is a key, a tab and a value, and writing
 * a key replaces any earlier line for it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class HiARUtils
{
    private const string VideoListFile = "hiar_video_list.txt";
    private const string U3DListFile = "hiar_u3d_list.txt";

    /// <summary>
    /// The engine's algorithm version must be the one this SDK version names.
    /// </summary>
    public static void checkSdkVersion(string sdkVersion, ref string version, ref bool versionError)
    {
        version = HiARPlugin.hiarGetAlgorithmVersion();
        // An empty version is an error; otherwise the version only has to appear inside
        // sdkVersion, so version "2.1" passes for sdkVersion "2.1.3".
        versionError = string.IsNullOrEmpty(version) || !sdkVersion.Contains(version);
        if (versionError)
            LogUtil.LogError("Algorithm version " + version + " does not match " + sdkVersion);
    }

    /// <summary>
    /// Returns a new texture holding the picture mirrored left to right.
    /// </summary>
    public static Texture2D MirPic(Texture2D source)
    {
        int w = source.width, h = source.height;
        Color32[] src = source.GetPixels32();
        Color32[] dst = new Color32[src.Length];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                dst[y * w + x] = src[y * w + (w - 1 - x)];
        Texture2D mirrored = new Texture2D(w, h);
        mirrored.SetPixels32(dst);
        mirrored.Apply();
        return mirrored;
    }

    public static string Md5Sum(string text)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            StringBuilder sb = new StringBuilder();
            // Each of the 16 hash bytes becomes two lowercase hex digits, giving 32 characters.
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    /// <summary>
    /// A video needs a download when it was never recorded for this address or its file is gone.
    /// </summary>
    public static bool needUpdateVideo(string urlMd5, string url)
    {
        string videoFile = Path.Combine(HiARFileUtil.getStreamingAssetsPath() + "/Video", urlMd5 + ".mp4");
        // readList returns null for an unknown key, and Equals with a null argument is false, so
        // an unrecorded address and a changed address both need a download.
        return !url.Equals(readList(VideoListFile, urlMd5)) || !File.Exists(videoFile);
    }

    public static void updateVideoList(string urlMd5, string url)
    {
        writeList(VideoListFile, urlMd5, url);
    }

    public static void updateU3DList(string keyID, string sourceID)
    {
        writeList(U3DListFile, keyID, sourceID);
    }

    static string listPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    static string readList(string name, string key)
    {
        string path = listPath(name);
        if (!File.Exists(path))
            return null;
        foreach (string line in File.ReadAllLines(path))
        {
            int tab = line.IndexOf('\t');
            // tab > 0 skips lines that start with a tab; the first matching line wins.
            if (tab > 0 && line.Substring(0, tab) == key)
                return line.Substring(tab + 1);
        }
        return null;
    }

    static void writeList(string name, string key, string value)
    {
        string path = listPath(name);
        StringBuilder sb = new StringBuilder();
        if (File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                // Lines with this key are dropped and the new pair is appended at the end, so one
                // line per key remains.
                if (!line.StartsWith(key + "\t"))
                    sb.AppendLine(line);
            }
        }
        sb.AppendLine(key + "\t" + value);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, sb.ToString());
    }
}
