/*
 * Exercises HiAREngine end to end as xUnit facts. Each fact builds a scene with Scene.Engine,
 * starts AR, and steps frames with Scene.Frames, which calls the engine's Update and then runs one
 * player frame. The native side is steered two ways: environment variables set the camera image, a
 * busy camera, the camera rotation and the algorithm version, and Scene.Visible lines set the
 * frames in which a target is seen. Results are read from the created cameras, the background mesh
 * UVs, BackgroundCamera's static projection, recorded tracking events and console output captured
 * by Output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using branerix;
using UnityEngine;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so Scene.Reset runs before each one and gives it
    /// fresh SDK statics, screen settings, environment variables and temp folders.
    /// </summary>
    public EngineTests()
    {
        Scene.Reset();
    }

    /// <summary>
    /// Collects the callback names in order, so a fact can compare the whole event sequence with
    /// one Assert.Equal.
    /// </summary>
    sealed class Events : List<string>, ITrackableEventHandler
    {
        public void OnTargetFound(RecoResult r) { Add("found"); }
        public void OnTargetTracked(RecoResult r, Matrix4x4 pose) { Add("tracked"); }
        public void OnTargetLost(RecoResult r) { Add("lost"); }
    }

    static Camera Cam(string name)
    {
        // Single throws when no camera, or more than one, has the name, so a duplicate background
        // camera fails the fact here.
        return UnityEngine.Object.FindObjectsOfType<Camera>().Single(c => c.name == name);
    }

    static Vector2[] Uv()
    {
        // The facts compare the four UV corners of the mesh named camera source to see which part
        // of the camera image is shown.
        return UnityEngine.Object.FindObjectsOfType<MeshFilter>().Single(f => f.name == "camera source").mesh.uv;
    }

    static ImageTarget Target(string id)
    {
        // The key file must exist under StreamingAssets/HiAR/Posters so the key the target names
        // can load.
        Scene.Key("Posters", id);
        ImageTarget target = new GameObject(id).AddComponent<ImageTarget>();
        target.keyID_Editor = id;
        target.keyGroup_Editor = "Posters";
        return target;
    }

    static string Output(Action action)
    {
        // Console output goes to a StringWriter and is restored in finally, so a failing action
        // cannot leave later facts writing into this buffer.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    static string Gui(HiAREngine engine)
    {
        // OnGUI is private, so it is invoked by reflection; its dialog text shows up in the
        // captured console output with the [GUI] prefix the facts search for.
        return Output(() => typeof(HiAREngine).GetMethod("OnGUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(engine, null));
    }

    [Fact]
    public void StartARBuildsTheBackgroundCopiesCameraFramesAndPauseResumeQuitFollow()
    {
        string picture = Path.Combine(Scene.Root, "picture.ppm");
        // A binary PPM of 2x2 pixels after the P6 header: red, green, blue, white.
        File.WriteAllBytes(picture, Encoding.ASCII.GetBytes("P6 2 2 255\n").Concat(new byte[] { 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255 }).ToArray());
        // The facts below expect this image spread over a 640x480 texture, red in the first pixel
        // and white in the last.
        Environment.SetEnvironmentVariable("HIAR_STUB_CAMERA_IMAGE", picture);
        HiAREngine engine = Scene.Engine();

        Assert.True(engine.StartAR());
        Scene.Frames(engine, 2);

        Camera background = Cam("camera background");
        Assert.True(background.orthographic);
        Assert.False(background.GetComponent<EdgeCheckAnimation>().enabled);
        Camera main = Cam("main camera");
        // The main camera shares the background projection, clears only depth so the background
        // image stays visible, and leaves layer 30 out of its culling mask.
        Assert.Equal(BackgroundCamera.projectMatrix, main.projectionMatrix);
        Assert.Equal(CameraClearFlags.Depth, main.clearFlags);
        Assert.Equal(0, main.cullingMask & (1 << 30));
        Color32[] pixels = BackgroundCamera.Instance().CameraTexture.GetPixels32();
        Assert.Equal(640 * 480, pixels.Length);
        Assert.Equal(new Color32(255, 0, 0, 255), pixels[0]);
        Assert.Equal(new Color32(255, 255, 255, 255), pixels[pixels.Length - 1]);

        // Pausing closes the native camera and removes the edge animation after one frame;
        // unpausing reopens the camera on the next engine frame with exactly one animation again.
        Player.Pause(true);
        Player.RunFrames(1);
        Assert.False(HiARPlugin.hiarIsOpen());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<EdgeCheckAnimation>());
        Player.Pause(false);
        Scene.Frames(engine, 1);
        Assert.True(HiARPlugin.hiarIsOpen());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<EdgeCheckAnimation>());

        Player.Quit();
        Assert.False(HiARPlugin.hiarIsOpen());
        Assert.False(HiARPlugin.inited);
    }

    [Fact]
    public void StartARShowsTheDialogForEmptyKeysBusyCameraAndMissingParameters()
    {
        // An empty secret fails StartAR before any camera work and sets the private dialog text.
        HiAREngine engine = Scene.Engine(secret: "");
        Assert.False(engine.StartAR());
        Assert.Equal("AppKey and Secret cant be empty !", Scene.Private<string>(engine, "showGUIErrorDialogContent"));

        engine.Secret = "s";
        // Moving the camera parameter file aside makes StartAR fail with an error type message;
        // finally moves it back so later facts still find it.
        string para = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "cameradata", "ZalraVikCameraPara");
        File.Move(para, para + "~");
        try { Assert.False(engine.StartAR()); }
        finally { File.Move(para + "~", para); }
        Assert.StartsWith("Error Type: HiAR_ERROR_", Scene.Private<string>(engine, "showGUIErrorDialogContent"));

        // With the busy flag set, StartAR fails even with valid keys, OnGUI prints the
        // camera-in-use text, and the camera is left closed.
        Environment.SetEnvironmentVariable("HIAR_STUB_CAMERA_BUSY", "1");
        Assert.False(engine.StartAR());
        Assert.Contains("[GUI] The camera may be in use by another app", Gui(engine));
        Assert.False(HiARPlugin.hiarIsOpen());
    }

    [Fact]
    public void ProjectionAndBackgroundUvsCropTheSameShareOfTheCameraOnWideAndTallScreens()
    {
        HiAREngine engine = Scene.Engine();
        engine.StartAR();
        Scene.Frames(engine, 1);
        // A 640x480 camera on the default 1280x720 screen: 16:9 is wider than 4:3, so only 0.75 of
        // the height is shown and v runs 0.125 to 0.875. The values imply a focal length of 600
        // pixels: m00 = 2 * 600 / 640 = 1.875 and m11 = 2 * 600 / 360 = 2.5 * 4/3.
        Assert.Equal(1.875f, BackgroundCamera.projectMatrix.m00, 4);
        Assert.Equal(2.5f * 4 / 3, BackgroundCamera.projectMatrix.m11, 4);
        Assert.Equal(new[] { new Vector2(0, 0.875f), new Vector2(1, 0.875f), new Vector2(1, 0.125f), new Vector2(0, 0.125f) }, Uv());

        // StopAR comes first so the next StartAR rebuilds the projection and UVs for the new
        // screen size.
        engine.StopAR();
        Screen.height = 1024;
        engine.StartAR();
        Scene.Frames(engine, 1);
        // At 1280x1024, which is narrower than 4:3, the width is cropped instead: 600 of 640
        // pixels, u 0.03125 to 0.96875, so m00 = 1200 / 600 = 2 and m11 = 1200 / 480 = 2.5.
        Assert.Equal(2f, BackgroundCamera.projectMatrix.m00, 4);
        Assert.Equal(2.5f, BackgroundCamera.projectMatrix.m11, 4);
        Assert.Equal(new[] { new Vector2(0.03125f, 1), new Vector2(0.96875f, 1), new Vector2(0.96875f, 0), new Vector2(0.03125f, 0) }, Uv());
    }

    [Fact]
    public void RecognitionControlRaisesEventsOnlyWhileOnAndShowsTheEdgeWhileNothingIsFound()
    {
        // The poster is visible in two frame ranges; the first falls while recognition is still
        // off, so it must raise no events.
        Scene.Visible("1 4 poster 0 0 -500", "9 40 poster 0 0 -500");
        HiAREngine engine = Scene.Engine();
        Events events = new Events();
        ImageTarget target = Target("poster");
        target.RegisterTrackableEventHandler(events);
        engine.StartAR();
        Scene.Frames(engine, 5);
        EdgeCheckAnimation edge = Cam("camera background").GetComponent<EdgeCheckAnimation>();
        Assert.Empty(events);
        Assert.False(edge.enabled);

        // Once recognition is on, the edge animation runs while nothing is found and stops as soon
        // as the poster is found.
        engine.StartRecognition();
        Scene.Frames(engine, 2);
        Assert.True(edge.enabled);
        Scene.Frames(engine, 4);
        Assert.Equal(new[] { "found", "tracked" }, events);
        Assert.False(edge.enabled);

        // Pausing raises lost at once and zeroes the key's visible count; resuming finds the
        // poster again, and stopping raises a second lost.
        engine.PauseRecognition();
        Assert.Equal(0, target.Recokey.VisibleValue);
        Scene.Frames(engine, 3);
        engine.ResumeRecognition();
        Scene.Frames(engine, 2);
        engine.StopRecognition();
        Scene.Frames(engine, 3);
        Assert.Equal(new[] { "found", "tracked", "lost", "found", "tracked", "lost" }, events);
    }

    [Fact]
    public void MirrorSplitScreenAndMultiTargetModeReachTheCamerasAndTheEngine()
    {
        // Both targets share the same frames, so the sum of their visible counts shows how many
        // the engine reports: one in single mode, two once MulitMode and MaxImageNum 2 apply.
        Scene.Visible("1 40 a 0 0 -500", "1 40 b 0 0 -500");
        HiAREngine engine = Scene.Engine();
        GameObject left = new GameObject("left camera");
        left.AddComponent<Camera>();
        left.AddComponent<HiARCamera>();
        engine.useSpliteScreen = engine.spliteFullScreen = true;
        // Split screen reaches BackgroundCamera before StartAR, which then adds a right background
        // camera; the extra left camera takes the left half and the main camera the right.
        BackgroundCamera.Instance().ConfigSplite(engine.useSpliteScreen, engine.spliteFullScreen);
        ImageTarget a = Target("a"), b = Target("b");
        engine.StartAR();
        engine.StartRecognition();
        Scene.Frames(engine, 3);

        Assert.Equal(new Rect(0, 0, 0.5f, 1), Cam("camera background").rect);
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), Cam("right camera background").rect);
        Assert.Equal(new Rect(0, 0, 0.5f, 1), Cam("left camera").rect);
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), Cam("main camera").rect);
        // Each viewport is half as wide, so m00 doubles from 1.875 to 3.75.
        Assert.Equal(3.75f, BackgroundCamera.projectMatrix.m00, 4);
        Assert.Equal(1, a.Recokey.VisibleValue + b.Recokey.VisibleValue);

        // Mirroring negates m00, reaches the left camera's projection, sets ContentFlipH and moves
        // the first UV corner to u 0.75.
        engine.SetBackgroundMirror(true);
        engine.MulitMode = true;
        engine.MaxImageNum = 2;
        Scene.Frames(engine, 2);
        Assert.True(HiAREngine.ContentFlipH);
        Assert.Equal(-3.75f, BackgroundCamera.projectMatrix.m00, 4);
        Assert.Equal(BackgroundCamera.projectMatrix, Cam("left camera").projectionMatrix);
        Assert.Equal(new Vector2(0.75f, 0.875f), Uv()[0]);
        Assert.Equal(2, a.Recokey.VisibleValue + b.Recokey.VisibleValue);
    }

    [Fact]
    public void AndroidCameraFollowsARAndEachOrientationSetsRotationAndFlips()
    {
        // On Android the engine opens and closes the native camera with AR, and the reported 270
        // degree rotation decides the content flags for each screen orientation.
        Application.platform = RuntimePlatform.Android;
        Environment.SetEnvironmentVariable("HIAR_STUB_CAMERA_ROTATION", "270");
        HiAREngine engine = Scene.Engine();
        engine.OnEnable();
        var flags = new List<string>();
        string log = Output(() =>
        {
            foreach (ScreenOrientation o in new[] { ScreenOrientation.Portrait, ScreenOrientation.LandscapeLeft, ScreenOrientation.PortraitUpsideDown, ScreenOrientation.LandscapeRight })
            {
                Screen.orientation = o;
                engine.StartAR();
                Scene.Frames(engine, 1);
                // Records the three static content flags per orientation; StopAR between runs
                // makes each StartAR open the camera again.
                flags.Add(o + " " + HiAREngine.ContentRotate90 + " " + HiAREngine.ContentFlipH + " " + HiAREngine.ContentFlipV);
                engine.StopAR();
            }
            Screen.orientation = ScreenOrientation.Portrait;
            // A 720x1280 portrait screen moves the projection into its off-diagonal terms: m01
            // holds the negated landscape m11 and m10 the landscape m00.
            Screen.width = 720;
            Screen.height = 1280;
            engine.StartAR();
            Scene.Frames(engine, 1);
            Assert.Equal(-2.5f * 4 / 3, BackgroundCamera.projectMatrix.m01, 4);
            Assert.Equal(1.875f, BackgroundCamera.projectMatrix.m10, 4);
            engine.ResetCameraDirection(HiAREngine.DeviceDirection.CAMERA_FRONT);
            Scene.Frames(engine, 1);
        });
        engine.OnDisable();

        Assert.Equal(new[] { "Portrait True True True", "LandscapeLeft False False False", "PortraitUpsideDown True True True",
            "LandscapeRight False True True" }, flags);
        Assert.Equal(HiAREngine.DeviceDirection.CAMERA_FRONT, engine.CameraDirection);
        Assert.True(HiAREngine.ContentRotate90 && HiAREngine.ContentFlipH && !HiAREngine.ContentFlipV);
        // Five back opens: the four orientation runs and the portrait start. Five closes: the four
        // StopAR calls and the switch to the front camera, which then opens it.
        Assert.Equal(5, log.Split('\n').Count(l => l.Contains("openCamera back")));
        Assert.Equal(5, log.Split('\n').Count(l => l.Contains("HiAR_Unity: closeCamera")));
        Assert.Contains("openCamera front", log.Substring(log.LastIndexOf("HiAR_Unity: closeCamera")));
    }

    [Fact]
    public void NativeLogLinesReachTheLogUntilUnregisteredAndAVersionMismatchShowsTheLabel()
    {
        // The engine treats this reported algorithm version as a mismatch: versionError is set and
        // OnGUI shows the label.
        Environment.SetEnvironmentVariable("HIAR_STUB_ALGORITHM_VERSION", "v2.0.0_0000000");
        HiAREngine engine = Scene.Engine();
        string registered = Output(() => { engine.OnEnable(); engine.StartAR(); Scene.Frames(engine, 1); });
        // After OnDisable unregisters the native log callback, StopAR still logs its own line but
        // no HiAR_Unity line reaches the console.
        string unregistered = Output(() => { engine.OnDisable(); engine.StopAR(); });

        Assert.Contains("HiAR_Unity: hiarStartBackgroundCamera: 640x480 camera started", registered);
        Assert.Contains("HiAR_Unity: multi-target mode off", registered);
        Assert.Contains("HiAREngine ==   StopAR()", unregistered);
        Assert.DoesNotContain("HiAR_Unity", unregistered);
        Assert.True(Scene.Private<bool>(engine, "versionError"));
        Assert.Contains("[GUI] Algorithm Version error!", Gui(engine));
    }
}
