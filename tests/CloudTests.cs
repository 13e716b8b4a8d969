using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using branerix;
using UnityEngine;
using Xunit;

/// <summary>
/// A game's CloudRecognition: binds each cloud target found to a new ImageTarget object and keeps what it was told.
/// </summary>
class CloudGame : CloudRecognition, ICloudRecoEventHandler
{
    /// <summary>
    /// Set by OnCloudReco: the last result and the target bound for it.
    /// </summary>
    public RecoResult Found;
    public ImageTarget Target;
    public readonly List<string> Events = new List<string>();

    /// <summary>
    /// Names the new object after the image and binds it through the result's key id; the tests
    /// then compare Target.Recokey with the key that KeyManager holds.
    /// </summary>
    public override void OnCloudReco(RecoResult recoResult)
    {
        Found = recoResult;
        Target = new GameObject(recoResult.ImgName).AddComponent<ImageTarget>();
        bindingGameObject(Target.gameObject, recoResult.KeyId);
    }

    public void OnCloudStart() { Events.Add("start"); }

    /// <summary>
    /// result.ToString gives the enum name, for example RESULT_SUCCCESS, which the tests compare as
    /// text.
    /// </summary>
    public void OnCloudComplete(CloudReco.CloudRecoResult result) { Events.Add(result.ToString()); }

    /// <summary>
    /// The cloud stand-in with a catalog of these target lines (each with its key, a 400 x 300 pattern, unless its id
    /// starts with "nokey"), its token set behind the licence check.
    /// </summary>
    public static CloudService Service(params string[] targets)
    {
        CloudService cloud = new CloudService(Path.Combine(Scene.Root, "catalog"));
        File.WriteAllLines(Path.Combine(cloud.Catalog, "targets.txt"), targets);
        foreach (string t in targets)
            if (!t.StartsWith("nokey"))
                File.WriteAllText(Path.Combine(cloud.Catalog, t.Split(' ')[0] + ".db"), "400 300");
        cloud.SetAuthResult("test-token");
        return cloud;
    }

    /// <summary>
    /// AR and recognition started, and a CloudGame in the scene.
    /// </summary>
    public static CloudGame Start(HiAREngine engine, bool auto = true)
    {
        engine.StartAR();
        engine.StartRecognition();
        CloudGame game = new GameObject("cloud").AddComponent<CloudGame>();
        // With AutoCloudReco on, recognition runs by itself and TiggerCloudReco raises nothing, as
        // the manual test shows.
        game.AutoCloudReco = auto;
        game.RegisterCloudRecoEventHandler(game);
        Scene.Frames(engine, 2);
        return game;
    }

    /// <summary>
    /// Frames until done holds, at most 5 s.
    /// </summary>
    public static bool Until(HiAREngine engine, Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            // Returns false instead of failing, so a caller can assert on the result or, as the
            // manual trigger helper does, ignore it.
            if (clock.ElapsedMilliseconds > 5000)
                return false;
            // The engine's Update is called here by hand only while the engine is disabled, so the
            // engine still advances each frame when a test leaves it switched off.
            if (!engine.enabled)
                engine.Update();
            Player.RunFrames(1);
        }
        return true;
    }
}

public class CloudTests
{
    const string Refused = "Auth failed ! Please enter the correct appkey and secret";

    public CloudTests()
    {
        Scene.Reset();
    }

    [Fact]
    public void StartSendsTheLicenceRequestAndTheRefusalStopsAR()
    {
        using (new CloudService(Path.Combine(Scene.Root, "catalog")))
        {
            HiAREngine engine = Scene.Engine();
            engine.enabled = true;
            Assert.True(CloudGame.Until(engine, () => Scene.Private<bool>(engine, "showGUIErrorDialog")));
            Assert.Equal(Refused, Scene.Private<string>(engine, "showGUIErrorDialogContent"));
            Assert.False(Scene.Private<bool>(engine, "_running"));
            Assert.False(Auth.isinAuth);
            // A refusal is final: AR stops, no request stays in flight and the try count is back
            // to zero.
            Assert.Equal(0, Scene.Private<int>(engine, "authNum"));
        }
    }

    [Fact]
    public void OtherFailuresAreRetriedUntilThreeTriesAndBadCredentialsAreNot()
    {
        HiAREngine engine = Scene.Engine();
        for (int tries = 1; tries <= 3; tries++)
        {
            // 500001 is not a credentials error, so each of the first two failures starts a new
            // try, which Until waits out; the third failure gives up without a dialog.
            engine.authFailed("{\"retCode\":500001,\"comment\":\"busy\"}");
            Assert.Equal(tries < 3, Auth.isinAuth);
            Assert.True(CloudGame.Until(engine, () => !Auth.isinAuth));
        }
        Assert.False(Scene.Private<bool>(engine, "showGUIErrorDialog"));

        engine = Scene.Engine();
        // A fresh engine starts the count again; 401011 gets no retry and shows the refusal text
        // at once.
        engine.authFailed("{\"retCode\":401011,\"comment\":\"expired\"}");
        Assert.False(Auth.isinAuth);
        Assert.Equal(Refused, Scene.Private<string>(engine, "showGUIErrorDialogContent"));
    }

    [Fact]
    public void AutomaticRecognitionBindsTheTargetAndTheFirstSightingCachesItsKey()
    {
        using (CloudService cloud = CloudGame.Service("poster Poster 640 480 android,a1,a.bundle windows,w1,poster.bundle"))
        {
            Scene.Visible("1 100000 poster 0 0 -500");
            HiAREngine engine = Scene.Engine();
            CloudGame game = CloudGame.Start(engine);
            string data = Path.Combine(Application.persistentDataPath, "Data", "poster.db");
            // The key file appearing under Data marks the end of the first sighting.
            Assert.True(CloudGame.Until(engine, () => File.Exists(data)));

            Assert.Equal(new[] { "start", "RESULT_SUCCCESS" }, game.Events);
            Assert.Equal("Poster", game.Found.ImgName);
            Assert.Equal(640, game.Found.Width);
            Assert.True(game.Found.IsCloudReco);
            Assert.Equal(cloud.Url + "/files/poster.bundle", game.Found.AssetBundleUrl);
            IKEY key = KeyManager.Instance().getKeyFromID("poster");
            Assert.Same(key, game.Target.Recokey);
            // PixelWidth is the result's width divided by 100, so a width of 640 gives 6.4.
            Assert.Equal(6.4f, game.Target.PixelWidth);
            Assert.Equal("400 300", File.ReadAllText(Path.Combine(Application.persistentDataPath, "Data_Temp", "poster.db")));
            Assert.Equal("400 300", File.ReadAllText(data));
            Assert.True(CloudDataManager.Instance(Application.persistentDataPath).contains("poster"));

            // Ending and restarting KeyManager checks that the cached key is loaded back from disk
            // with a real target id and its image name.
            KeyManager.Instance().stop_sync();
            KeyManager.Instance().OnDestory();
            KeyManager.Instance().initKeyManager();
            IKEY reloaded = KeyManager.Instance().getKeyFromID("poster");
            Assert.NotEqual(Key.NO_ID, reloaded.TargetID);
            Assert.Equal("Poster", reloaded.ImgName);
            KeyManager.Instance().stop_sync();
        }
    }

    [Fact]
    public void ManualRecognitionSendsOnlyWithAutoOffAndReportsEachFailure()
    {
        using (CloudService cloud = CloudGame.Service("nokey Ghost 100 100 windows,w1,ghost.bundle"))
        {
            HiAREngine engine = Scene.Engine();
            CloudGame game = CloudGame.Start(engine);
            // AutoCloudReco is still on, so a manual trigger must raise no event.
            game.TiggerCloudReco();
            Assert.Empty(game.Events);

            game.AutoCloudReco = false;
            // Each call clears the log, triggers once and waits for start plus one result, then
            // returns both as one line. Until's result is not checked, so a missing result shows
            // up as a shorter line.
            Func<string> trigger = () =>
            {
                game.Events.Clear();
                game.TiggerCloudReco();
                CloudGame.Until(engine, () => game.Events.Count == 2);
                return string.Join(" ", game.Events);
            };
            Assert.Equal("start RESULT_PARSE_ERROR", trigger());
            File.WriteAllText(Path.Combine(cloud.Catalog, "targets.txt"), "");
            Assert.Equal("start RESULT_KEY_ERROR", trigger());

            // The recognize address first points at a loopback address the test serves nothing on,
            // then at an HTML page, to get the network and parse errors; the recognizer must be
            // free again afterwards.
            AuthResult.setResult("{\"token\":\"t\",\"apis\":{\"recognize\":{\"recognize\":\"http://127.0.0.1:9/reco\"},\"log\":{}}}");
            Assert.Equal("start RESULT_NET_ERROR", trigger());
            File.WriteAllText(Path.Combine(cloud.Catalog, "page.html"), "<html></html>");
            AuthResult.setResult("{\"token\":\"t\",\"apis\":{\"recognize\":{\"recognize\":\"" + cloud.Url + "/files/page.html\"},\"log\":{}}}");
            Assert.Equal("start RESULT_PARSE_ERROR", trigger());
            Assert.Equal(CloudRecoStatus.FREE, RecognizeManager.Instance().getStatus());
            // With the token cleared, a trigger sends nothing, but calling do_recogonize directly
            // reports RESULT_AUTH_ERROR at once, before any frame runs.
            cloud.SetAuthResult("");
            game.Events.Clear();
            game.TiggerCloudReco();
            Assert.Empty(game.Events);
            RecognizeManager.Instance().do_recogonize(BackgroundCamera.Instance().SmallTexture);
            Assert.Equal(new[] { "start", "RESULT_AUTH_ERROR" }, game.Events);

            KeyManager.Instance().stop_sync();
        }
    }

    [Fact]
    public void FramesWithTooFewFeaturesSendNothingAndEachLowersTheThreshold()
    {
        using (CloudService cloud = CloudGame.Service())
        {
            HiAREngine engine = Scene.Engine();
            CloudGame game = CloudGame.Start(engine, false);
            // 11 squares make 44 features. The first trigger falls short of 50, sends nothing and
            // lowers the threshold, so the second trigger is sent and Until waits for its result.
            Camera(engine, 11);
            game.TiggerCloudReco();
            Assert.Empty(game.Events);
            Assert.Equal(CloudRecoStatus.FREE, RecognizeManager.Instance().getStatus());
            game.TiggerCloudReco();
            Assert.Equal("start", Assert.Single(game.Events));
            Assert.True(CloudGame.Until(engine, () => game.Events.Count == 2));

            // A uniform picture has no features, which is under even the lower threshold of 40, so
            // nothing is sent.
            Camera(engine, 0);
            game.Events.Clear();
            game.TiggerCloudReco();
            Assert.Empty(game.Events);
            KeyManager.Instance().stop_sync();
        }
    }

    [Fact]
    public void ARecognitionLeftBusyIsFreedByTheStatusTimer()
    {
        RecognizeManager recognize = RecognizeManager.Instance();
        recognize.start();
        // The status timer must put a recognizer left RECOGNIZING back to FREE. The loop polls
        // every 50 ms for up to 3.5 s, and the change must not happen before 900 ms have passed.
        recognize.updateStatus(CloudRecoStatus.RECOGNIZING);
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        while (recognize.getStatus() != CloudRecoStatus.FREE && clock.ElapsedMilliseconds < 3500)
            System.Threading.Thread.Sleep(50);
        CloudRecoStatus status = recognize.getStatus();
        recognize.stop();
        Assert.Equal(CloudRecoStatus.FREE, status);
        Assert.True(clock.ElapsedMilliseconds >= 900);
    }

    /// <summary>
    /// Restarts the camera on a white 640 x 480 picture with this many black squares: 4 features each (44 between
    /// the thresholds 40 and 50), none for a uniform picture.
    /// </summary>
    static void Camera(HiAREngine engine, int squares)
    {
        byte[] rgb = Enumerable.Repeat((byte)255, 640 * 480 * 3).ToArray();
        // Each square is 22 pixels wide, six to a row, at x = 40 + 80 * column, with rows 200
        // pixels apart starting at y = 100. Square 7 sits at column 1, row 1, covering x 120 to
        // 141 and y 300 to 321. A 13th square would start a third row at y 500, beyond the
        // 480-pixel height.
        for (int i = 0; i < squares; i++)
            for (int y = 100 + 200 * (i / 6); y < 122 + 200 * (i / 6); y++)
                for (int x = 40 + 80 * (i % 6); x < 62 + 80 * (i % 6); x++)
                    rgb[(y * 640 + x) * 3] = rgb[(y * 640 + x) * 3 + 1] = rgb[(y * 640 + x) * 3 + 2] = 0;
        string path = Path.Combine(Scene.Root, "camera" + squares + ".ppm");
        // A binary PPM: the text header followed by the RGB bytes, row by row.
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes("P6 640 480 255\n").Concat(rgb).ToArray());
        // The picture is named through HIAR_STUB_CAMERA_IMAGE, the camera is restarted with StopAR
        // and StartAR, and two frames run so the new picture is in use.
        Environment.SetEnvironmentVariable("HIAR_STUB_CAMERA_IMAGE", path);
        engine.StopAR();
        engine.StartAR();
        Scene.Frames(engine, 2);
    }

    [Fact]
    public void ALicenceSuccessSendsTheCrashLogWithTheToken()
    {
        using (CloudService cloud = CloudGame.Service())
        {
            HiAREngine engine = Scene.Engine();
            Auth.setAppKey("test-key");
            Auth.setAppSecret("test-secret");
            Auth.authSucceed();
            string crash = Path.Combine(Application.temporaryCachePath, "crashlog.txt");
            Directory.CreateDirectory(Application.temporaryCachePath);
            File.WriteAllText(crash, "crash at frame 7");
            Auth.authSucceed();

            string dir = Path.Combine(cloud.Catalog, "crashlogs");
            // Polls for a non-empty file, since File.WriteAllText can create the file before its
            // text is in it.
            Assert.True(CloudGame.Until(engine, () => Directory.Exists(dir) && Directory.GetFiles(dir).Length > 0 &&
                File.ReadAllText(Directory.GetFiles(dir)[0]) != ""));
            Assert.Equal("crash at frame 7", File.ReadAllText(Assert.Single(Directory.GetFiles(dir))));
        }
    }
}
