/*
 * Drives VideoPlayer components on quads through the player loop and checks the playback position,
 * the texture it fills, whether the renderer shows, and download events. Clips come from files in
 * StreamingAssets or, in the last fact, from a CloudService on a local port. The texture colour
 * follows the position, which lets facts confirm which frame is shown. Positions are checked in
 * ranges because frames, not time, are stepped, and the inner BasePlayer is read from a private
 * field by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using branerix;
using UnityEngine;
using Xunit;

public class VideoTests
{
    public VideoTests()
    {
        Scene.Reset();
        // Every fact finds this clip at StreamingAssets/clip.mp4, through LocalPath or
        // AbsolutePath.
        File.WriteAllText(Path.Combine(Scene.StreamingAssets, "clip.mp4"), "any bytes: the stand-in player has no codec");
    }

    // A quad under parent, set up while inactive (as Unity deserializes fields before Awake), then shown.
    static VideoPlayer Quad(Transform parent, Action<VideoPlayer> setup)
    {
        GameObject quad = new GameObject("quad");
        quad.SetActive(false);
        quad.transform.SetParent(parent, false);
        quad.AddComponent<MeshFilter>();
        quad.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
        VideoPlayer vp = quad.AddComponent<VideoPlayer>();
        // The fields are set while the object is inactive, so the player's enable logic finds them
        // set when the object is activated.
        setup(vp);
        quad.SetActive(true);
        return vp;
    }

    static Color32 Pixel(VideoPlayer vp)
    {
        return ((Texture2D)vp.PlayMaterial.mainTexture).GetPixels32()[0];
    }

    [Fact]
    public void LocalClipPlaysIntoTheTextureAndSwitchesTheTargetToFullScreen()
    {
        Target target = new GameObject("target").AddComponent<Target>();
        // The Target is disabled, yet playFullScreen and playOriginScale still change its
        // PlayFullScreen flag.
        target.enabled = false;
        VideoPlayer vp = Quad(target.transform, v => v.LocalPath = "clip.mp4");
        Renderer renderer = vp.GetComponent<Renderer>();
        // The renderer stays hidden until the clip is open.
        Assert.False(renderer.enabled);

        Player.RunFrames(20);

        Assert.True(renderer.enabled);
        Texture2D texture = (Texture2D)vp.PlayMaterial.mainTexture;
        Assert.Equal(320, texture.width);
        Assert.Equal(240, texture.height);
        Assert.Equal(10000, vp.getDuration());
        int position = vp.getCurrentPosition();
        // After 20 frames playback has started but not passed 1000.
        Assert.InRange(position, 1, 1000);
        Color32 c = Pixel(vp);
        // Blue stays 128 and red plus green add to 255; the next fact pins (0, 255) at position 0
        // and (127, 128) at 5000.
        Assert.Equal(128, c.b);
        Assert.Equal(255, c.r + c.g);

        // Seeking 50 before the 10000 end and running 40 frames passes the end.
        vp.seekTo(9950);
        Player.RunFrames(40);
        Assert.InRange(vp.getCurrentPosition(), 1, 9000); // IsLoop (on by default) wrapped it

        vp.playFullScreen();
        Assert.True(target.PlayFullScreen);
        vp.playOriginScale();
        Assert.False(target.PlayFullScreen);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void PauseHoldsSeekMovesStopRewindsAndPlayAtTheEndStartsAgain()
    {
        // AbsolutePath is used and looping is off, so playback that reaches the end stays there.
        VideoPlayer vp = Quad(null, v => { v.AbsolutePath = Path.Combine(Scene.StreamingAssets, "clip.mp4"); v.IsLoop = false; });
        Player.RunFrames(2);
        vp.Pause();
        // Seeking while paused moves the position to exactly 5000 and updates the texture, and 20
        // frames do not advance it.
        vp.seekTo(5000);
        Player.RunFrames(20);
        Assert.Equal(5000, vp.getCurrentPosition());
        Assert.Equal(new Color32(127, 128, 128, 255), Pixel(vp));

        vp.Play();
        Player.RunFrames(20);
        Assert.InRange(vp.getCurrentPosition(), 5001, 6000);

        // Stop rewinds to 0 and shows the colour of position 0.
        vp.Stop();
        Player.RunFrames(10);
        Assert.Equal(0, vp.getCurrentPosition());
        Assert.Equal(new Color32(0, 255, 128, 255), Pixel(vp));

        vp.Play();
        vp.seekTo(9950);
        Player.RunFrames(40);
        Assert.Equal(10000, vp.getCurrentPosition()); // no loop: it stays at the end
        // Play at the end restarts from the beginning.
        vp.Play();
        Player.RunFrames(10);
        Assert.InRange(vp.getCurrentPosition(), 1, 1000);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void DisablePausesAndKeepsThePositionEnableReopensTheClip()
    {
        VideoPlayer vp = Quad(null, v => v.LocalPath = "clip.mp4");
        Renderer renderer = vp.GetComponent<Renderer>();
        Player.RunFrames(2);
        vp.seekTo(5000);
        // Deactivating pauses the inner BasePlayer: kept lies between 5000 and 5500, and 20
        // inactive frames do not move it.
        vp.gameObject.SetActive(false);
        BasePlayer bvp = Scene.Private<BasePlayer>(vp, "bvp");
        int kept = bvp.CurrentPosition;
        Assert.InRange(kept, 5000, 5500);
        Player.RunFrames(20);
        Assert.Equal(kept, bvp.getCurrentPosition());

        // The first enable registers it with VideoControl as a new player: a full open from the start.
        vp.gameObject.SetActive(true);
        // Right after activation the renderer is hidden until the reopened clip yields a frame.
        Assert.False(renderer.enabled);
        Player.RunFrames(2);
        Assert.True(renderer.enabled);
        Assert.InRange(vp.getCurrentPosition(), 0, 1000);

        // Later enables reopen the known clip at the kept position; a user pause survives.
        vp.Pause();
        vp.seekTo(5000);
        vp.gameObject.SetActive(false);
        vp.gameObject.SetActive(true);
        Player.RunFrames(20);
        Assert.True(renderer.enabled);
        Assert.Equal(5000, vp.getCurrentPosition());
        // The texture shows the colour of 5000 while the user pause holds.
        Assert.Equal(new Color32(127, 128, 128, 255), Pixel(vp));
        vp.Play();
        Player.RunFrames(10);
        Assert.InRange(vp.getCurrentPosition(), 5001, 6000);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AClipOfAnotherSizeGetsBuffersOfItsSize()
    {
        VideoPlayer vp = Quad(null, v => v.LocalPath = "clip.mp4");
        Player.RunFrames(2);
        string small = Path.Combine(Scene.Root, "small.mp4");
        // This file's text makes a 64x48 clip, unlike clip.mp4's 320x240.
        File.WriteAllText(small, "64 48");
        BasePlayer bvp = Scene.Private<BasePlayer>(vp, "bvp");
        Texture2D texture = null;
        // Open returns 0 and hands the callback a texture of the new width; UpdateTexture accepts
        // it and returns 0 too.
        Assert.Equal(0, bvp.Open(small, t => texture = t, true));
        Assert.Equal(64, texture.width);
        Assert.Equal(0, bvp.UpdateTexture(texture));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void AbsolutePathComesBeforeLocalPathAndAStreamOpensTheUrl()
    {
        // No exception may reach the player loop on a platform with no video player.
        Application.platform = (RuntimePlatform)13; // Linux: no video player for it
        Quad(null, v => v.LocalPath = "clip.mp4");
        Player.RunFrames(2);
        Assert.Empty(Player.Exceptions);
        Application.platform = RuntimePlatform.WindowsPlayer;

        // AbsolutePath wins over LocalPath: its file is missing, so the renderer stays off and the
        // duration is 0 although clip.mp4 exists.
        VideoPlayer missing = Quad(null, v => { v.LocalPath = "clip.mp4"; v.AbsolutePath = Path.Combine(Scene.Root, "missing.mp4"); });
        Player.RunFrames(5);
        Assert.False(missing.GetComponent<Renderer>().enabled);
        Assert.Equal(0, missing.getDuration());
        UnityEngine.Object.Destroy(missing.gameObject);

        // With IsLocal off and StreamVideo on the URL is opened, and the renderer shows with the
        // same 10000 duration.
        VideoPlayer stream = Quad(null, v => { v.IsLocal = false; v.StreamVideo = true; v.VideoUrl = "http://127.0.0.1:9/live.mp4"; v.LocalPath = "clip.mp4"; });
        Player.RunFrames(5);
        Assert.True(stream.GetComponent<Renderer>().enabled);
        Assert.Equal(10000, stream.getDuration());
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// Records every load callback as text in call order.
    /// </summary>
    class LoadLog : ILoadVideoEventHandler
    {
        public readonly List<string> Events = new List<string>();
        public void OnLoadStart(string url) { Events.Add("start " + url); }
        public void OnLoadProgress(float progress) { Events.Add("progress " + progress); }
        public void OnLoadComplete() { Events.Add("complete"); }
        public void OnLoadError(Exception error) { Events.Add("error " + error.Message); }
    }

    static VideoPlayer Download(string url, LoadLog log)
    {
        // IsLocal and StreamVideo both off select the download path for VideoUrl; the log is
        // registered before activation so the first load is recorded.
        return Quad(null, v => { v.IsLocal = false; v.StreamVideo = false; v.VideoUrl = url; v.RegisterLoadVideoEventHandler(log); });
    }

    [Fact]
    public void DownloadReportsErrorsSavesUnderTheUrlMd5AndTheNextStartUsesTheCache()
    {
        HiAREngine engine = Scene.Engine();
        // An empty URL with no handler must pass quietly; a handler registered later sees start
        // and the error from a direct DownLoadVideo call.
        VideoPlayer quiet = Download("", null);
        Scene.Frames(engine, 2);
        LoadLog empty = new LoadLog();
        quiet.RegisterLoadVideoEventHandler(empty);
        quiet.DownLoadVideo("");
        Assert.Equal(new[] { "start ", "error url is null or empty" }, empty.Events);

        string url, cached;
        LoadLog log = new LoadLog();
        // The service serves its catalog folder under /files/ and is disposed before the cache
        // checks, so a later start cannot reach it.
        using (CloudService service = new CloudService(Path.Combine(Scene.Root, "catalog")))
        {
            File.WriteAllText(Path.Combine(service.Catalog, "clip.mp4"), "video bytes");
            url = service.Url + "/files/clip.mp4";
            // A finished download is stored in StreamingAssets/Video under the MD5 of the URL plus
            // .mp4.
            cached = Path.Combine(Scene.StreamingAssets, "Video", HiARUtils.Md5Sum(url) + ".mp4");
            string absentUrl = service.Url + "/files/none.mp4";
            LoadLog absent = new LoadLog();
            VideoPlayer none = Download(absentUrl, absent);
            // Polls up to 400 frames until an error event arrives.
            for (int i = 0; i < 400 && !absent.Events.Exists(e => e.StartsWith("error")); i++)
                Scene.Frames(engine, 1);
            Assert.Contains("error The remote server returned an error: (404) Not Found.", absent.Events);
            Assert.False(none.GetComponent<Renderer>().enabled);
            // A failed download leaves no cache file and no visible renderer.
            Assert.False(File.Exists(Path.Combine(Scene.StreamingAssets, "Video", HiARUtils.Md5Sum(absentUrl) + ".mp4")));
            UnityEngine.Object.Destroy(none.gameObject);
            VideoPlayer vp = Download(url, log);
            for (int i = 0; i < 400 && !vp.GetComponent<Renderer>().enabled; i++)
                Scene.Frames(engine, 1);
            Assert.True(vp.GetComponent<Renderer>().enabled);
            UnityEngine.Object.Destroy(vp.gameObject);
        }
        Assert.Equal(new[] { "start " + url, "progress 1", "complete" }, log.Events);
        Assert.Equal("video bytes", File.ReadAllText(cached));
        // With the file cached, needUpdateVideo reports no update for that URL.
        Assert.False(HiARUtils.needUpdateVideo(HiARUtils.Md5Sum(url), url));

        LoadLog again = new LoadLog();
        // With the service gone, the new player shows within three frames from the cache and
        // raises no load events.
        VideoPlayer next = Download(url, again);
        Scene.Frames(engine, 3);
        Assert.True(next.GetComponent<Renderer>().enabled);
        Assert.Empty(again.Events);
        Assert.Empty(Player.Exceptions);
        // StreamingAssets is not under the per-fact Root, so the cached file is deleted here.
        File.Delete(cached);
    }
}
