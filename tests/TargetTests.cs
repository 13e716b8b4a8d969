/*
 * Checks how targets follow recognition results: image and marker targets raise found, tracked and
 * lost, and are placed in the scene from the engine's pose matrix. Each fact writes key files with
 * Scene.Key and visible frame ranges with Scene.Visible, creates targets, then starts AR and
 * recognition and steps frames. A Recorder on a target logs each event together with the target's
 * position at that moment, so placement is checked per event. Centre mode, full screen, keys that
 * cannot load and TargetManager's listing are covered too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using branerix;
using UnityEngine;
using Xunit;

public class TargetTests
{
    public TargetTests()
    {
        Scene.Reset();
    }

    /// <summary>
    /// Registers itself when built; each callback stores an event text and the target's position at
    /// that call.
    /// </summary>
    sealed class Recorder : ITrackableEventHandler
    {
        public readonly List<string> Events = new List<string>();
        public readonly List<Vector3> Positions = new List<Vector3>();
        readonly Target target;

        public Recorder(Target target)
        {
            this.target = target;
            target.RegisterTrackableEventHandler(this);
        }

        public void OnTargetFound(RecoResult r) { Add("found " + r.KeyId); }
        public void OnTargetTracked(RecoResult r, Matrix4x4 pose) { Add("tracked " + r.KeyId); }
        public void OnTargetLost(RecoResult r) { Add("lost " + r.KeyId); }

        void Add(string e)
        {
            Events.Add(e);
            Positions.Add(target.transform.position);
        }
    }

    static ImageTarget Image(string group, string id, float pixelWidth = 400)
    {
        ImageTarget target = new GameObject(id).AddComponent<ImageTarget>();
        target.keyGroup_Editor = group;
        target.keyID_Editor = id;
        target.PixelWidth = pixelWidth;
        return target;
    }

    /// <summary>
    /// Fails with the actual coordinates as the message when any axis differs by 0.01 or more.
    /// </summary>
    static void Near(float x, float y, float z, Vector3 v)
    {
        Assert.True(Math.Abs(v.x - x) < 0.01f && Math.Abs(v.y - y) < 0.01f && Math.Abs(v.z - z) < 0.01f, v.x + " " + v.y + " " + v.z);
    }

    /// <summary>
    /// StartAR must succeed before recognition starts; a false result fails the fact here.
    /// </summary>
    static void Start(HiAREngine engine)
    {
        Assert.True(engine.StartAR());
        engine.StartRecognition();
    }

    // The engine's pose: 90 degrees about its z axis (x -> y), pattern corner at (30, -40, -600).
    const string TurnedPose = "0 1 0 0  -1 0 0 0  0 0 1 0  30 -40 -600 1";

    [Fact]
    public void ImageTargetRaisesFoundTrackedLostAndIsPlacedFromThePose()
    {
        HiAREngine engine = Scene.Engine();
        Scene.Key("Books", "b1", 400, 300);
        // Seven frames cover the visible range of frames 2 to 4 and the frames after it, so the
        // sequence ends with one lost.
        Scene.Visible("2 4 b1 " + TurnedPose);
        // PixelWidth 200 against the key's 400 halves every scene distance, as traced below.
        ImageTarget target = Image("Books", "b1", 200);
        Recorder recorder = new Recorder(target);
        Start(engine);

        Scene.Frames(engine, 7);

        Assert.Equal(new[] { "found b1", "tracked b1", "tracked b1", "lost b1" }, recorder.Events);
        // The target's key is the one key KeyManager loaded locally.
        Assert.Same(target.Recokey, KeyManager.Instance().getLocalKeyList().Single());
        // Pattern centre (200, 150) in the engine frame -> (-120, 160, -600); z flipped for Unity,
        // then 400 pattern units over 200 scene units halves it. The target lies on its x-z plane.
        foreach (Vector3 position in recorder.Positions.Take(3))
            Near(-60, 80, 300, position);
        // With the turned pose the target's forward points along -x and its up along -z.
        Near(-1, 0, 0, target.transform.rotation * Vector3.forward);
        Near(0, 0, -1, target.transform.rotation * Vector3.up);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void FaceMarkerRaisesFoundTrackedLostThroughItsFmTarget()
    {
        HiAREngine engine = Scene.Engine();
        // fm;7 names a marker with id 7 rather than a key file, so no Scene.Key call is needed.
        Scene.Visible("2 3 fm;7 0 0 -100");
        FMTarget target = new GameObject("marker").AddComponent<FMTarget>();
        target.markerId = 7;
        Recorder recorder = new Recorder(target);
        Start(engine);

        Scene.Frames(engine, 6);

        Assert.Equal(new[] { "found 7", "tracked 7", "lost 7" }, recorder.Events);
        // A marker is 1 engine unit wide and DefaultLength (6) scene units.
        Near(3, 3, 600, recorder.Positions[0]);
        Assert.Equal(KeyType.FM, target.Recokey.getType());
    }

    [Fact]
    public void CentreModeMovesTheEngineAndLeavesTheTargetWhereItWas()
    {
        HiAREngine engine = Scene.Engine();
        Scene.Key("Books", "b1", 400, 300);
        Scene.Visible("2 9 b1 " + TurnedPose);
        ImageTarget other = Image("Books", "b2");
        ImageTarget target = Image("Books", "b1", 200);
        target.transform.position = new Vector3(1, 2, 3);
        // Setting a second centre target clears _isCenter on the first, so only b1 is the centre.
        engine.SetCenterTarget(other);
        engine.SetCenterTarget(target);
        Assert.False(other._isCenter);
        Start(engine);

        Scene.Frames(engine, 4);

        // In centre mode the target keeps its own position and upright rotation, and the engine's
        // transform takes the pose instead.
        Near(1, 2, 3, target.transform.position);
        Near(0, 0, 1, target.transform.rotation * Vector3.forward);
        Transform moved = engine.transform;
        // Seen from the engine object, the target sits where the pose puts it.
        Near(-60, 80, 300, Quaternion.Inverse(moved.rotation) * (target.transform.position - moved.position));
        Near(0, 0, -1, Quaternion.Inverse(moved.rotation) * (target.transform.rotation * Vector3.up));
    }

    [Fact]
    public void FullScreenPlacesTheTargetUprightAtTheScreenCentreFromTheFirstFrame()
    {
        HiAREngine engine = Scene.Engine();
        Scene.Key("Books", "b1", 400, 300);
        Scene.Visible("2 9 b1 " + TurnedPose);
        ImageTarget target = Image("Books", "b1", 200);
        target.PlayFullScreen = true;
        Recorder recorder = new Recorder(target);
        Start(engine);

        Scene.Frames(engine, 4);

        // In full screen only found and one tracked are raised, and every recorded position is the
        // same.
        Assert.Equal(new[] { "found b1", "tracked b1" }, recorder.Events);
        // Camera 640x480 (fy 600) cropped to 1280x720: projection[5] = 2.5 * 4/3; the pattern
        // width spans it at 400 * projection[5] / 2 units, halved by the pixel ratio.
        Assert.Equal(2.5f * 4 / 3, BackgroundCamera.originProjectMatrix[5], 4);
        foreach (Vector3 position in recorder.Positions)
            Near(0, 0, 333.333f, position);
        // Upright whatever the pose: forward is +y and up is -z.
        Near(0, 1, 0, target.transform.rotation * Vector3.forward);
        Near(0, 0, -1, target.transform.rotation * Vector3.up);
        // 720 high over a 4:3 pattern 540 high.
        Near(4f / 3, 4f / 3, 4f / 3, target.transform.localScale);
    }

    [Fact]
    public void KeysThatCannotLoadRaiseNothing()
    {
        HiAREngine engine = Scene.Engine();
        // Neither target's key loads: no Books/missing.db is written, and the FMTarget's markerId
        // is left unset.
        Scene.Visible("2 9 missing 0 0 -100", "2 9 fm;-10000 0 0 -100");
        ImageTarget image = Image("Books", "missing");
        FMTarget marker = new GameObject("unset").AddComponent<FMTarget>();
        Recorder imageEvents = new Recorder(image);
        Recorder markerEvents = new Recorder(marker);
        Start(engine);

        Scene.Frames(engine, 5);

        // Both keys keep NO_ID, the failed image key stays out of the local list, and the visible
        // scene lines raise no events.
        Assert.Equal(Key.NO_ID, image.Recokey.TargetID);
        Assert.Equal(Key.NO_ID, marker.Recokey.TargetID);
        Assert.DoesNotContain(image.Recokey, KeyManager.Instance().getLocalKeyList());
        Assert.Empty(imageEvents.Events);
        Assert.Empty(markerEvents.Events);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TargetManagerListsImageThenFaceMarkerTargetsAndStripsTheirBackground()
    {
        HiAREngine engine = Scene.Engine();
        FMTarget marker = new GameObject("marker").AddComponent<FMTarget>();
        ImageTarget image = Image("Books", "b1");
        // Both targets get a mesh so RemoveAllTargetsBgImg has components to remove.
        foreach (Target target in new Target[] { marker, image })
        {
            target.gameObject.AddComponent<MeshFilter>();
            target.gameObject.AddComponent<MeshRenderer>();
        }
        TargetManager manager = engine.GetComponent<TargetManager>();

        manager.RemoveAllTargetsBgImg();
        manager.FindTargets();
        // Destroy takes effect at the end of a frame, so one frame runs before the removed
        // components are checked.
        Player.RunFrames(1);

        // The image target is listed first though the marker was created first.
        Assert.Equal(new Target[] { image, marker }, manager.GetTargetList());
        Assert.Null(image.GetComponent<MeshRenderer>());
        Assert.Null(marker.GetComponent<MeshFilter>());
    }
}
