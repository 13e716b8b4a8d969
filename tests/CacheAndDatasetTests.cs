/*
 * Tests three stores kept on disk. The first is the dataset list built from the HiAR XML files
 * under StreamingAssets, the second is CloudDataManager's records of cloud targets, and the third
 * is KeyManager's cloud key list loaded from those records. Each test writes its input files or
 * records, ends or reloads the store, and checks what a fresh read gives back.
 */
using System.IO;
using System.Linq;
using branerix;
using HIAR.SDK.Util;
using Xunit;

public class CacheAndDatasetTests
{
    public CacheAndDatasetTests()
    {
        Scene.Reset();
    }

    [Fact]
    public void DatasetListsTheKeysWhoseDbExistsBesideTheDefaultEntry()
    {
        string hiar = Path.Combine(Scene.StreamingAssets, "HiAR");
        // Only b1 gets a key from Scene.Key; b2 is also listed in Books.xml but is expected to be
        // dropped, and Lonely.xml, which has no items, is expected to give no entry at all.
        Scene.Key("Books", "b1");
        Directory.CreateDirectory(hiar);
        File.WriteAllText(Path.Combine(hiar, "Books.xml"),
            "<Set><KeyItemList>" +
            "<KeyItem name=\"first\" targetID=\"b1\" version=\"1.0\" width=\"400\" height=\"300\" extName=\"jpg\"/>" +
            "<KeyItem name=\"second\" targetID=\"b2\" version=\"1.0\" width=\"10\" height=\"10\" extName=\"jpg\"/>" +
            "</KeyItemList></Set>");
        File.WriteAllText(Path.Combine(hiar, "Lonely.xml"), "<Set><KeyItemList/></Set>");

        var dataSet = LoadDataSetHelper.GetInstance().DataSet;

        // The "----" entry comes first and holds one item of that same name.
        Assert.Equal(new[] { "----", "Books" }, dataSet.Keys.ToArray());
        TargetInfo info = Assert.Single(dataSet["Books"]);
        Assert.Equal("b1", info.TargetID);
        Assert.Equal(400, info.Width);
        Assert.Equal("----", dataSet["----"].Single().Name);
    }

    [Fact]
    public void CloudDataManagerFlushesRecordsAndANewInstanceReadsThemBack()
    {
        CloudDataManager manager = CloudDataManager.Instance(Scene.Root);
        // The content holds a quote, a backslash and a newline to check that they survive the
        // write and the read back unchanged.
        Assert.True(manager.add(new CloudTargetData("k1", "poster", "", "s1", "http://c/1?q=\"a\\b\"\n", 640, 480, KeyType.IMAGE)));
        // A second record with an existing key id is refused, and the first record is kept.
        Assert.False(manager.add(new CloudTargetData("k1", "again", "", "", "", 1, 1, KeyType.IMAGE)));
        Assert.True(manager.add(new CloudTargetData("k2", "card", "", "", "", 2, 3, KeyType.FM)));
        manager.remove("k2");
        // These two calls end the first manager, whose records the new instance below must read
        // back; k2 was removed before this point and must not reappear.
        manager.stop_sync();
        manager.OnDestory();

        CloudDataManager reread = CloudDataManager.Instance(Scene.Root);
        CloudTargetData data = Assert.Single(reread.getCloudDataList());
        Assert.Equal("k1", data.keyId);
        Assert.Equal("poster", data.imgName);
        Assert.Equal("http://c/1?q=\"a\\b\"\n", data.content);
        Assert.Equal(640, data.width);
        Assert.Equal(KeyType.IMAGE, data.type);
        reread.stop_sync();
    }

    [Fact]
    public void KeyManagerLoadsStoredKeysAndKeepsTheNewestFive()
    {
        CloudDataManager stored = CloudDataManager.Instance(UnityEngine.Application.persistentDataPath);
        for (int i = 0; i < 7; i++)
            stored.add(new CloudTargetData("c" + i, "img" + i, "", "", "", 100, 100, KeyType.IMAGE, "2026-01-0" + (i + 1) + " 10:00:00"));
        stored.stop_sync();
        stored.OnDestory();

        KeyManager keys = KeyManager.Instance();
        keys.initKeyManager();
        Assert.Equal(7, keys.getCloudKeyList().Count);
        Assert.True(keys.getKeyFromID("c3").IsCloudReco);
        keys.addImageKey("", "local");
        keys.removeKeyFromID("local");
        Assert.False(keys.contain("local"));

        // Trims the list to the five newest keys, newest first: c6 down to c2.
        keys.keyMaxCheck();
        Assert.Equal(new[] { "c6", "c5", "c4", "c3", "c2" }, keys.getCloudKeyList().Select(k => k.KeyID).ToArray());

        keys.updateKeyToFile();
        keys.stop_sync();
        keys.OnDestory();
        // Trimming the key list does not shrink the stored records: all seven remain after
        // updateKeyToFile.
        CloudDataManager reread = CloudDataManager.Instance(UnityEngine.Application.persistentDataPath);
        Assert.Equal(7, reread.size());
        reread.stop_sync();
    }
}
