// Stand-in for the Unity engine: Resources, TextAsset, Texture2D (JPEG/PNG via System.Drawing), WWW over files, plain-text AssetBundle.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Clamp = 1 }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"), path);
            bool wantTexture = typeof(Texture).IsAssignableFrom(systemTypeInstance);
            // Only a .png file is found for textures in this stub, whereas Unity loads any texture
            // it has imported.
            string file = wantTexture ? (File.Exists(full + ".png") ? full + ".png" : null) : Find(full);
            if (file == null) return null;
            Object asset = wantTexture ? (Object)Texture2D.FromPng(file) : new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileName(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        static string Find(string full)
        {
            if (File.Exists(full)) return full;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
        }

        /// <summary>
        /// This unloads nothing in this stub, whereas Unity frees unused assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] data) { this.data = data; }
        public byte[] bytes { get { return data; } }
        public string text { get { return Decode(data); } }

        internal static string Decode(byte[] data)
        {
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true)) return reader.ReadToEnd();
        }
    }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// This returns a number from GetHashCode, not a graphics handle as in Unity.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetHashCode()); }
    }

    public class Texture2D : Texture
    {
        readonly int w, h;
        readonly TextureFormat format;
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipmap argument is ignored here.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            w = width;
            h = height;
            this.format = format;
            pixels = new Color32[width * height];
        }

        public override int width { get { return w; } }
        public override int height { get { return h; } }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != w * h)
                throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            pixels = (Color32[])colors.Clone();
        }

        public void LoadRawTextureData(byte[] data)
        {
            if (data.Length < 4 * w * h) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < w * h; i++)
            {
                byte p = data[4 * i], q = data[4 * i + 1], r = data[4 * i + 2], s = data[4 * i + 3];
                pixels[i] = format == TextureFormat.ARGB32 ? new Color32(q, r, s, p)
                    : format == TextureFormat.BGRA32 ? new Color32(r, q, p, s) : new Color32(p, q, r, s);
            }
        }

        /// <summary>
        /// This does nothing in this stub, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }

        public byte[] EncodeToJPG(int quality)
        {
            using (var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
            using (var ms = new MemoryStream())
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                var row = new byte[bd.Stride];
                for (int y = 0; y < h; y++)
                {
                    int src = (h - 1 - y) * w;
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = pixels[src + x];
                        row[3 * x] = c.b; row[3 * x + 1] = c.g; row[3 * x + 2] = c.r;
                    }
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, row.Length);
                }
                bmp.UnlockBits(bd);
                var codec = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                var ps = new EncoderParameters(1);
                ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                bmp.Save(ms, codec, ps);
                return ms.ToArray();
            }
        }

        internal static Texture2D FromPng(string file)
        {
            using (var bmp = new Bitmap(file))
            {
                var t = new Texture2D(bmp.Width, bmp.Height);
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, t.w, t.h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var row = new byte[4 * t.w];
                for (int y = 0; y < t.h; y++)
                {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
                    int dst = (t.h - 1 - y) * t.w;
                    for (int x = 0; x < t.w; x++)
                        t.pixels[dst + x] = new Color32(row[4 * x + 2], row[4 * x + 1], row[4 * x], row[4 * x + 3]);
                }
                bmp.UnlockBits(bd);
                return t;
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string url;
        readonly byte[] data;
        readonly string err;
        AssetBundle bundle;

        /// <summary>
        /// This stub reads a local file at once, and any other URL with a scheme fails with an
        /// error. Unity downloads over the network and finishes later.
        /// </summary>
        public WWW(string url)
        {
            this.url = url;
            string path = LocalPath(url);
            if (path == null) { err = "Unsupported URL: " + url; return; }
            try { data = File.ReadAllBytes(path); }
            catch (Exception) { err = "Couldn't open file " + path; }
        }

        /// <summary>
        /// The version and the cache are ignored here.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        static string LocalPath(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string p = url.Substring(7);
                if (p.Length > 2 && p[0] == '/' && p[2] == ':') return p.Substring(1);
                return p.StartsWith("/") ? "/" + p.TrimStart('/') : p;
            }
            return url.Contains("://") ? null : url;
        }

        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }
        public string error { get { return err; } }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public void Dispose() { }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && data != null) bundle = AssetBundle.FromBytes(data, Path.GetFileName(LocalPath(url)));
                return bundle;
            }
        }
    }

    public class AssetBundle : Object
    {
        string[] paths;

        /// <summary>
        /// The bundle is read as plain text, one asset path per line, whereas Unity bundles are
        /// binary. Data holding a zero byte, or with no paths, gives null.
        /// </summary>
        internal static AssetBundle FromBytes(byte[] data, string name)
        {
            if (Array.IndexOf(data, (byte)0) >= 0) return null;
            string[] paths = TextAsset.Decode(data).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (paths.Length == 0) return null;
            return new AssetBundle { paths = paths, name = name };
        }

        public string[] GetAllAssetNames() { return paths.Select(p => p.ToLowerInvariant()).ToArray(); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            Func<string, bool> same = s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase);
            string found = paths.FirstOrDefault(a => same(a) || same(Path.GetFileName(a))
                || same(Path.ChangeExtension(a, null)) || same(Path.GetFileNameWithoutExtension(a)));
            Object asset = null;
            // Only a GameObject request yields an asset here: an empty prefab named after the
            // file. Unity loads the stored asset of any type.
            if (found != null && type.IsAssignableFrom(typeof(GameObject)))
                asset = GameObject.CreatePrefab(Path.GetFileNameWithoutExtension(found));
            return new AssetBundleRequest(asset);
        }

        /// <summary>
        /// The argument is ignored, and only the path list is dropped.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { paths = new string[0]; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object loaded;
        internal AssetBundleRequest(Object asset) { loaded = asset; }
        public Object asset { get { return loaded; } }
    }
}
