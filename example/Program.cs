// The host's part of a game that uses the SDK: one scene built in code, recognition started, the player loop run.
// Usage: mono Example.exe <appkey> <secret> [frames]
using System;
using UnityEngine;
using branerix;

static class Program
{
    static int Main(string[] args)
    {
        // Fewer than two arguments prints the usage line and exits with code 2 before any scene
        // object is built.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example <appkey> <secret> [frames]");
            return 2;
        }
        // The optional third argument is the frame count, 60 when absent; int.Parse throws on text
        // that is not an integer, such as "abc".
        int frames = args.Length > 2 ? int.Parse(args[2]) : 60;

        GameObject hiar = new GameObject("HiAREngine");
        hiar.AddComponent<TargetManager>();
        // The key and secret from the command line are set on the engine component right after it
        // is added, before StartRecognition runs.
        HiAREngine engine = hiar.AddComponent<HiAREngine>();
        engine.AppKey = args[0];
        engine.Secret = args[1];

        GameObject camera = new GameObject("main camera");
        camera.AddComponent<Camera>();
        camera.AddComponent<HiARCamera>();

        GameObject poster = new GameObject("poster");
        ImageTarget image = poster.AddComponent<ImageTarget>();
        image.keyID_Editor = "poster";
        image.keyGroup_Editor = "Posters";
        image.imageName = "poster";
        image.imgWidth = 400;
        image.imgHeight = 300;
        poster.AddComponent<Printer>();

        GameObject marker = new GameObject("marker 7");
        // The marker object gets an FMTarget with id 7 and its own Printer, so each target reports
        // through a separate handler.
        marker.AddComponent<FMTarget>().markerId = 7;
        marker.AddComponent<Printer>();

        // Recognition starts only after every scene object exists; the player then runs the given
        // number of frames and quits, and Main returns 0.
        engine.StartRecognition();
        Player.RunFrames(frames);
        Player.Quit();
        return 0;
    }
}

// The game's own handler: prints what its target reports.
class Printer : MonoBehaviour, ITrackableEventHandler
{
    void Start()
    {
        // Registration happens in Start and attaches this handler to the Target component found on
        // the same object.
        GetComponent<Target>().RegisterTrackableEventHandler(this);
    }

    public void OnTargetFound(RecoResult recoResult)
    {
        Console.WriteLine("[example] frame " + Time.frameCount + ": found " + recoResult.KeyId);
    }

    public void OnTargetTracked(RecoResult recoResult, Matrix4x4 pose)
    {
        // The printed position comes from this object's transform, not from the pose argument.
        Vector3 p = transform.position;
        Console.WriteLine("[example] frame " + Time.frameCount + ": tracked " + recoResult.KeyId + " at " + p.x + " " + p.y + " " + p.z);
    }

    public void OnTargetLost(RecoResult recoResult)
    {
        Console.WriteLine("[example] frame " + Time.frameCount + ": lost " + recoResult.KeyId);
    }
}
