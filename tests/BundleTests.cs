using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using branerix;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

public class BundleTests
{
    /// <summary>
    /// An ImageTarget that records, for each loaded object handed to it, the parent and active
    /// state the object came with, then makes the object its own child and shows it.
    /// </summary>
    class Poster : ImageTarget
    {
        public readonly List<IHsGameObject> Configured = new List<IHsGameObject>();
        public Transform LoadedUnder;
        public bool LoadedActive;

        public override void ConfigCloudObject(IHsGameObject target)
        {
            Configured.Add(target);
            // Read before the reparenting below, so these hold the state the SDK left the object
            // in; the first test expects the engine's transform and a hidden object.
            LoadedUnder = target.HsGameObjectInstance.transform.parent;
            LoadedActive = target.HsGameObjectInstance.activeSelf;
            target.HsGameObjectInstance.transform.parent = transform;
            target.HsGameObjectInstance.SetActive(true);
        }
    }

    /// <summary>
    /// Turns each bundle load callback into one text line so a test can compare the whole sequence;
    /// for example, a full download ends with "progress 1" then "complete".
    /// </summary>
    class Events : ILoadBundleEventHandler
    {
        public readonly List<string> Log = new List<string>();
        public void OnLoadBundleStart(string url) { Log.Add("start " + url); }
        public void OnLoadBundleProgress(float progress) { Log.Add("progress " + progress); }
        public void OnLoadBundleComplete() { Log.Add("complete"); }
        public void OnLoadBundleError(Exception error) { Log.Add("error " + error.Message); }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts after Scene.Reset.
    /// </summary>
    public BundleTests()
    {
        Scene.Reset();
    }

    // A cloud key as CloudReco.parseResponse makes it, added to KeyManager and bound by bindingGameObject.
    static Poster Bind(string keyId, string content, Events events)
    {
        // These fields are set as the cloud parser would fill them; SourceID "s-" + keyId is what
        // the first test later finds in hiar_u3d_list.txt, tab-separated after the key id.
        ImageKey key = new ImageKey(keyId, true, "");
        key.Width = 400;
        key.Height = 300;
        key.SourceID = "s-" + keyId;
        key.Content = content;
        key.IsCloudReco = true;
        KeyManager.Instance().addKey(key);
        CloudRecognition cloudReco = new GameObject("cloud").AddComponent<CloudRecognition>();
        // Switched off; the test calls only its bindingGameObject.
        cloudReco.enabled = false;
        GameObject go = new GameObject(keyId);
        Poster poster = go.AddComponent<Poster>();
        poster.RegisterILoadBundleEventHandler(events);
        Assert.True(cloudReco.bindingGameObject(go, keyId));
        return poster;
    }

    static void Zip(string catalog, string name, string asset)
    {
        using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(catalog, name))))
        {
            zip.PutNextEntry(new ZipEntry("bundle.unity3d"));
            byte[] text = Encoding.UTF8.GetBytes(asset + "\n");
            zip.Write(text, 0, text.Length);
        }
    }

    /// <summary>
    /// Where a key's unpacked bundle is expected; the tests both read this file and write it
    /// directly.
    /// </summary>
    static string BundleFile(string keyId)
    {
        return Path.Combine(Application.persistentDataPath, "AssetBundles", keyId + ".unity3d");
    }

    /// <summary>
    /// Runs single frames until done holds, for at most 1000 frames, then fails the test if done
    /// still does not hold.
    /// </summary>
    static void Until(HiAREngine engine, Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
            Scene.Frames(engine, 1);
        Assert.True(done());
    }

    [Fact]
    public void CloudTargetDownloadsItsBundleAndConfiguresThePrefabOnItsNextUpdate()
    {
        using (CloudService cloud = new CloudService(Path.Combine(Scene.Root, "catalog")))
        {
            HiAREngine engine = Scene.Engine();
            Zip(cloud.Catalog, "box.zip", "assets/models/box.prefab");
            Events events = new Events();
            Poster poster = Bind("k1", cloud.Url + "/files/box.zip", events);

            // The start event is checked before any frame runs, so it must be raised within this
            // call.
            poster.downloadBundleFromHiAR(poster.Recokey.M_RecoResult);
            Assert.Equal(new[] { "start " + cloud.Url + "/files/box.zip" }, events.Log);
            Until(engine, () => poster.Configured.Count > 0);

            // Only the last two lines are compared, since any number of progress lines may come
            // before them.
            Assert.Equal(new[] { "progress 1", "complete" }, events.Log.Skip(events.Log.Count - 2));
            Assert.Equal("assets/models/box.prefab", File.ReadAllText(BundleFile("k1")).Trim());
            Assert.Contains("k1\ts-k1", File.ReadAllLines(Path.Combine(Application.persistentDataPath, "hiar_u3d_list.txt")));
            IHsGameObject loaded = Assert.Single(poster.Configured);
            Assert.Equal("box(Clone)", loaded.HsGameObjectInstance.name);
            // The loaded object arrives under the engine and hidden; Poster then moves it under
            // itself and shows it.
            Assert.Same(engine.transform, poster.LoadedUnder);
            Assert.False(poster.LoadedActive);
            Assert.Equal(IHsLoadStatus.HasConfig, loaded.Status);

            // A bundle on disk is not fetched again.
            events.Log.Clear();
            poster.downloadBundleFromHiAR(poster.Recokey.M_RecoResult);
            // Five frames give a repeated load time to raise events or configure again; it may do
            // neither.
            Scene.Frames(engine, 5);
            Assert.Empty(events.Log);
            Assert.Single(poster.Configured);
            Assert.Empty(Player.Exceptions);
        }
    }

    [Fact]
    public void AnUnservedAddressReportsAnError()
    {
        using (CloudService cloud = new CloudService(Path.Combine(Scene.Root, "catalog")))
        {
            HiAREngine engine = Scene.Engine();
            Events missingEvents = new Events();
            Poster missing = Bind("k2", cloud.Url + "/files/missing.zip", missingEvents);
            missing.downloadBundleFromHiAR(missing.Recokey.M_RecoResult);
            // Waits for a second event after start, then runs five more frames so that a late
            // configuration would still show up.
            Until(engine, () => missingEvents.Log.Count > 1);
            Scene.Frames(engine, 5);
            Assert.Equal("start " + cloud.Url + "/files/missing.zip", missingEvents.Log[0]);
            Assert.Contains("404", missingEvents.Log.Last());
            Assert.StartsWith("error ", missingEvents.Log.Last());
            // A failed download must leave no bundle file, since the first test shows that a
            // bundle on disk is taken as already downloaded.
            Assert.False(File.Exists(BundleFile("k2")));
            Assert.Empty(missing.Configured);
        }
    }

    [Fact]
    public void ReleasedObjectsWaitHiddenForReuseAndTheSixthUnusedEvictsTheOldest()
    {
        HiAREngine engine = Scene.Engine();
        // Bundles are written straight to disk before binding, which is the cached case of the
        // first test, so the address given to Bind is not expected to be fetched.
        Directory.CreateDirectory(Path.GetDirectoryName(BundleFile("k0")));
        Poster[] posters = new Poster[6];
        for (int i = 0; i < posters.Length; i++)
        {
            File.WriteAllText(BundleFile("k" + i), "assets/models/m" + i + ".prefab\n");
            posters[i] = Bind("k" + i, "http://127.0.0.1:9/none.zip", new Events());
            posters[i].downloadBundleFromHiAR(posters[i].Recokey.M_RecoResult);
        }
        // Two frames let each poster configure its object; Poster shows what it gets, so the first
        // object is active.
        Scene.Frames(engine, 2);
        GameObject first = Assert.Single(posters[0].Configured).HsGameObjectInstance;
        Assert.True(first.activeSelf);

        // Releasing hides the object and moves it back under the engine instead of destroying it.
        posters[0].DestroyGameOjbect();
        Assert.False(first.activeSelf);
        Assert.Same(engine.transform, first.transform.parent);
        // Loading the same bundle again hands back the very object released above, found by its
        // bundle path, with no second configuration.
        posters[0].downloadBundleFromHiAR(posters[0].Recokey.M_RecoResult);
        Assert.Same(first, posters[0].GetHsGameobject(BundleFile("k0")).HsGameObjectInstance);
        Assert.Single(posters[0].Configured);

        GameObject second = posters[1].Configured[0].HsGameObjectInstance;
        // posters[0] is released first, so its object is the oldest of the six unused ones. After
        // the sixth release and one frame, that object is destroyed and Unity's bool test on it
        // turns false, while the second object survives and five stay held.
        foreach (Poster poster in posters)
            poster.DestroyGameOjbect();
        Scene.Frames(engine, 1);
        Assert.False(first);
        Assert.True(second);
        Assert.False(GameObjectManager.Instance().contains(BundleFile("k0")));
        Assert.Equal(5, GameObjectManager.Instance().size());
        Assert.Empty(Player.Exceptions);
    }
}
