using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Wave sequencing: a CMap running in a scene with a spawner, a goal and sim time.</summary>
[Collection("Engine")]
public class GameWaveTests
{
    /// <summary>Two waves of plain enemies (two, then one; 1 s delay and interval; 2 s between waves),
    /// the first wave's entries of the given proto type. The map's HUD is only needed while the map is cleaned up.</summary>
    static CMap StartMap(string firstWaveProtoType = "CUnitProto")
    {
        GameData.Start();
        CUnitProto grunt = new CUnitProto { Name = "Grunt", EntityType = eEntityType.Hazard, PrefabName = "Grunt", StatElementProto = new CStatElementProto() };
        grunt.StatElementProto.StatProtos.Add(new CStatHealthProto { BaseValue = 10f });
        CGame.GameDB.EntityProtos[grunt.Name] = grunt;
        GameData.Prefabs(grunt.PrefabName);

        CMapProto proto = new CMapProto { Name = "Map1", WaveInterval = 2f };
        foreach (int count in new[] { 2, 1 })
        {
            CRDSWave wave = new CRDSWave { Count = count, SpawnDelay = 1f, SpawnInterval = 1f };
            wave.Contents.Add(new CRDSEntity { ProtoName = grunt.Name, ProtoType = proto.Waves.Count == 0 ? firstWaveProtoType : "CUnitProto" });
            proto.Waves.Add(wave);
        }
        proto.WinConditions.Add(new CConditionAllEnemiesDefeatedProto());
        proto.LossConditions.Add(new CConditionPlayerDiedProto());

        new GameObject("sim time", typeof(SimTime));
        new GameObject("spawner", typeof(CreepSpawner));
        new GameObject("goal", typeof(CreepGoal));
        GameObject hud = new GameObject("hud", typeof(UIHUDController));
        CMap map = new CMap(proto, eMapMode.Normal);
        map.Cleanup();
        Object.DestroyImmediate(hud);
        map.SetState(eMapState.Running);
        return map;
    }

    static void Run(CMap map, float seconds)
    {
        for (float t = 0f; t < seconds; t += EngineHost.FrameTime)
        {
            EngineHost.Frame();
            map.OnUpdate();
        }
    }

    static CUnit[] Living()
    {
        return Object.FindObjectsOfType<EntityLink>().Select(link => link.Entity).OfType<CUnit>().Where(unit => !unit.Dead).ToArray();
    }

    static void KillAll()
    {
        foreach (CUnit unit in Living())
            unit.Die();
    }

    [Fact]
    public void Waves_spawn_in_turn_and_the_map_is_won_once_every_wave_is_cleared()
    {
        CMap map = StartMap();

        Run(map, 0.1f);                                  // none alive: the first comes at once
        Assert.Equal(1, map.NumLivingSpawnedEnemies());
        Run(map, 1f);
        Assert.Equal(2, map.NumLivingSpawnedEnemies());
        Run(map, 1.5f);
        Assert.Equal(0, map.CurrentWaveIndex);           // the next wave waits out the interval
        Run(map, 1f);
        Assert.Equal(1, map.CurrentWaveIndex);
        Assert.Equal(2, map.NumLivingSpawnedEnemies());

        KillAll();
        Run(map, 0.1f);
        Assert.Equal(1, map.NumLivingSpawnedEnemies());
        Assert.Equal(eMapState.Running, map.State);
        KillAll();
        Run(map, 0.1f);
        Assert.Equal(eMapState.Won, map.State);
    }

    [Fact]
    public void A_wave_entry_of_no_unit_proto_type_spawns_nothing_and_the_next_wave_comes()
    {
        CMap map = StartMap("CNoSuchProto");

        Run(map, 3f);
        Assert.Equal(1, map.CurrentWaveIndex);
        Assert.Equal(1, map.NumLivingSpawnedEnemies());
    }
}
