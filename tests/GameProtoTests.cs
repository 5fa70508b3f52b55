/*
 * Packs the game's streaming assets into a zip laid out like the phone's package, points Unity's
 * data and streaming-assets paths at it, and starts CGame on it. Every zip and profile folder goes
 * under one temporary root, which is deleted when the process exits. Start packs once, lazily, and
 * reuses that zip; Pack with extra entries builds a separate zip for tests that need altered
 * content. The tests then check how CGameDB loads protos from the package.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>The game's proto files packed as the phone's package holds them, and a game started on them.</summary>
public static class GameData
{
    static string package;
    static readonly string root = Directory.CreateTempSubdirectory("game-tests").FullName;

    static GameData()
    {
        // Recursive delete removes the root and everything packed or saved beneath it.
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(root, true);
    }

    public static string Source([CallerFilePath] string file = "")
    {
        // CallerFilePath supplies this source file's path at compile time, so the assets are found
        // relative to the test sources rather than the working directory.
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "game", "StreamingAssets"));
    }

    /// <summary>A zip of the streaming assets with entries under assets/, plus any extra entries.</summary>
    public static string Pack(params (string name, string text)[] extra)
    {
        string path = Path.Combine(root, Guid.NewGuid().ToString("N") + ".apk");
        GameScenes.Pack(Source(), path);
        // Update mode appends the extra entries to the zip that GameScenes.Pack has just written.
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Update))
            foreach (var entry in extra)
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry.name).Open()))
                    writer.Write(entry.text);
        return path;
    }

    public static void UsePackage(string apk)
    {
        Application.dataPath = apk;
        Application.streamingAssetsPath = "jar:file://" + apk + "!/assets";
    }

    /// <summary>A fresh engine on the packaged protos and the given (else an empty) profile folder, then CGame.Init.</summary>
    public static CPlayer Start(string profileFolder = null)
    {
        EngineHost.Reset();
        UsePackage(package = package ?? Pack());
        Application.persistentDataPath = profileFolder ?? Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"))).FullName;
        CResourceCache.Clear();
        Prefabs("Prefabs/Player/Player");
        CGame.Instance.Init(Application.dataPath);
        return CGame.Instance.Player;
    }

    public static void Prefabs(params string[] paths)
    {
        foreach (string path in paths)
            EngineHost.RegisterPrefab(path, go => go.AddComponent<EntityLink>());
    }

    public static CUnit Unit(string protoName)
    {
        return new CUnit((CUnitProto)CGame.GameDB.GetProto<CEntityProto>(protoName));
    }
}

/// <summary>Job 10's proto loading: CGameDB reads every proto from the packaged app.</summary>
[Collection("Engine")]
public class GameProtoTests
{
    [Fact]
    public void Init_keys_each_packaged_proto_by_name_with_its_class()
    {
        Assert.NotNull(GameData.Start());
        CGameDB db = CGame.GameDB;
        Assert.IsType<CPlayerProto>(db.GetProto<CEntityProto>("Player"));
        Assert.IsType<CUnitProto>(db.GetProto<CEntityProto>("BulletTower"));
        Assert.IsType<CProjectileProto>(db.GetProto<CEntityProto>("ProjectileMissile"));
        Assert.IsType<CAbilityVRPowerBombardProto>(db.GetProto<CAbilityProto>("VRPowerBombard"));
        Assert.Equal("Map2", Assert.Single(db.GetProto<CMapProto>("Map1").UnlockMaps));
        Assert.Equal("Player.xml", db.GetProto<CEntityProto>("Player").FileName);

        Assert.Null(db.GetProto<CEntityProto>("NoSuchProto"));
        // The type argument selects the lookup: BulletTower is a CUnitProto, yet asking for
        // CUnitProto finds nothing.
        Assert.Null(db.GetProto<CUnitProto>("BulletTower"));
    }

    [Fact]
    public void A_file_that_fails_to_parse_stops_the_load_at_that_file()
    {
        EngineHost.Reset();
        // A byte order mark followed by an unclosed element, so the XML parse fails.
        GameData.UsePackage(GameData.Pack(("assets/Proto/Maps/Broken.xml", "\uFEFF<CMapProto><Name>Broken")));
        CGameDB db = new CGameDB(Application.dataPath);

        Assert.Throws<InvalidOperationException>(() => db.Init());
        // Entity protos loaded before the broken map file are kept, and loot tables are never
        // reached, so the load stops at the failing file.
        Assert.True(db.EntityProtos.ContainsKey("Player"));
        Assert.Empty(db.LootTableProtos);
    }
}
