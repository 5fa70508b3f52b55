/*
 * Checks the rules beneath the scenes: currency costs, tower upgrades, armour, piercing and
 * shields, death and loot, movement callbacks, projectile lead, conditions, medals and profile
 * loading. Each test begins with GameData.Start, which gives a fresh engine and CGame on the
 * packaged protos. Objects such as GameSettings, FlyoutManager or UIHUDController are added only
 * where a rule reaches them. WriteProfile writes save files in each version's layout so that
 * loading older layouts can be checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules the game's jobs rest on: currency, upgrades, combat, conditions, medals and saves.</summary>
[Collection("Engine")]
public class GameRulesTests
{
    static CCostCurrencyProto Cost(params uint[] amounts)
    {
        // Creates one Credits entry per amount, so Cost(60, 150) asks for both.
        return new CCostCurrencyProto { Currencies = amounts.Select(a => new CCurrency(eCurrencyType.Credits, a)).ToList() };
    }

    static uint Credits(CPlayer player) { return player.GetCurrency(eCurrencyType.Credits).Amount; }

    static void Settings() { new GameObject("settings", typeof(GameSettings)); }

    static void Hud() { new GameObject("hud", typeof(UIHUDController)); }

    [Fact]
    public void Costs_are_paid_all_or_nothing_and_refunds_add_back()
    {
        CPlayer player = GameData.Start();
        player.AddCurrencyAmount(new CCurrency(eCurrencyType.Credits, 100));

        // The combined 210 exceeds the 100 held, and nothing is taken, not even the affordable 60.
        Assert.False(player.SpendCost(Cost(60, 150)));
        Assert.Equal(100u, Credits(player));
        Assert.True(player.SpendCost(Cost(60)));
        Assert.False(player.SpendCost(Cost(60)));
        Assert.Equal(40u, Credits(player));
        player.AddCost(Cost(60));
        Assert.Equal(100u, Credits(player));

        CCurrency five = new CCurrency(eCurrencyType.Credits, 5);
        Assert.Equal(2u, (five - new CCurrency(eCurrencyType.Credits, 3)).Amount);
        // Subtracting more than the amount held leaves 5 unchanged instead of wrapping the
        // unsigned value.
        Assert.Equal(5u, (five - new CCurrency(eCurrencyType.Credits, 7)).Amount);
    }

    [Fact]
    public void Tower_upgrades_are_paid_raise_its_stats_by_level_and_add_half_to_its_sell_value()
    {
        CPlayer player = GameData.Start();
        player.AddCurrencyAmount(new CCurrency(eCurrencyType.Credits, 120));
        CUnit tower = GameData.Unit("BulletTower");   // costs 100; power 4, range 6
        Assert.Equal(50u, tower.GetUpgradeCostAmount());
        Assert.Equal(50u, tower.GetSellCostAmount());

        Assert.True(tower.Upgrade());                   // level 2: power x1.5, range +0.1
        Assert.Equal(70u, Credits(player));
        Assert.Equal(6f, tower.StatElement.GetStatValue<CStatPower>(), 4);
        // The range bonus is a fraction of 6: level 2 gives 6 x 1.1 = 6.6, and level 3 below gives
        // 6 x 1.25 = 7.5.
        Assert.Equal(6.6f, tower.StatElement.GetStatValue<CStatRange>(), 4);
        // The sell value grows by half the upgrade paid: 50 + 50 / 2 = 75.
        Assert.Equal(75u, tower.GetSellCostAmount());
        Assert.False(tower.Upgrade());                  // 100 more is not affordable
        Assert.Equal(70u, Credits(player));

        player.AddCurrencyAmount(new CCurrency(eCurrencyType.Credits, 100));
        // 70 + 100 = 170 credits pay the 100 upgrade, leaving 70 again.
        Assert.True(tower.Upgrade());                   // level 3 replaces level 2: power x2, range +0.25
        Assert.Equal(8f, tower.StatElement.GetStatValue<CStatPower>(), 4);
        Assert.Equal(7.5f, tower.StatElement.GetStatValue<CStatRange>(), 4);
        // 75 + 100 / 2 = 125. At the top level the upgrade cost is 0 and further upgrades are
        // refused.
        Assert.Equal(125u, tower.GetSellCostAmount());
        Assert.Equal(0u, tower.GetUpgradeCostAmount());
        Assert.False(tower.Upgrade());
        Assert.Equal(70u, Credits(player));
    }

    [Fact]
    public void Armour_cuts_damage_and_armour_piercing_scales_the_armour_down()
    {
        GameData.Start();
        Settings();
        CUnit truck = GameData.Unit("VehicleArmored");   // health 50, armour 0.5
        new CCombat(GameData.Unit("BulletTower")).Apply(truck);
        Assert.Equal(48f, truck.GetHealth(), 4);         // 4 x (1 - 0.5)

        CCombat beam = new CCombat(GameData.Unit("RailgunTower"));
        // Merging the beam ability's stats brings in its armour piercing of 0.5. Effective armour
        // becomes 0.5 x 0.5 = 0.25, the hit does 15 x 0.75 = 11.25, and 48 - 11.25 = 36.75.
        beam.CombineStats(CGame.GameDB.GetProto<CAbilityProto>("RailgunTowerBeam").StatElementProto.Create(null) as CStatElement);
        beam.Apply(truck);
        Assert.Equal(36.75f, truck.GetHealth(), 4);      // 15 x (1 - 0.5 x (1 - 0.5))
    }

    [Fact]
    public void Shields_each_absorb_a_whole_hit_before_health_is_touched()
    {
        GameData.Start();
        Settings();
        CUnit boss = GameData.Unit("VehicleBoss1");      // health 400, armour 0.3, 3 shields
        boss.ChargeShieldsToFull();
        List<(float health, float shields)> hits = new List<(float, float)>();
        boss.EntityDamagedHandler += (combat, health, shields) => hits.Add((health, shields));
        CCombat bullets = new CCombat(GameData.Unit("BulletTower"));

        for (int i = 0; i < 4; i++)
            bullets.Apply(boss);

        // Each of the first three hits reports 0 health and 1 shield, so the bullet power of 4
        // never reaches health while a shield remains.
        Assert.Equal(new[] { (0f, 1f), (0f, 1f), (0f, 1f) }, hits.Take(3));
        Assert.Equal(0f, boss.StatElement.GetStatValue<CStatShields>());
        Assert.Equal(397.2f, boss.GetHealth(), 4);       // the fourth hit: 4 x (1 - 0.3)
    }

    [Fact]
    public void Zero_health_kills_once_and_drops_loot_but_the_immortal_player_lives_on()
    {
        CPlayer player = GameData.Start();
        Settings();
        GameData.Prefabs("Prefabs/FX/FX vehicle explosion", "Prefabs/FX/FX loot");
        FlyoutManager flyouts = new GameObject("flyouts").AddComponent<FlyoutManager>();
        // Both flyout prefabs are set to a bare GameObject before any death or loot needs them.
        flyouts.CurrencyFlyoutPrefab = flyouts.CloseCallBonusFlyoutPrefab = new GameObject("flyout");
        CUnit truck = GameData.Unit("VehicleArmored");   // loot: 20 credits
        int deaths = 0;
        truck.DiedHandler += entity => deaths++;
        CCombat blast = new CCombat(GameData.Unit("RailgunTower"));
        // Power 1000 is far above the truck's 50 health, so one hit zeroes it.
        blast.StatElement.GetStat<CStatPower>().SetValue(1000f, false);

        blast.Apply(truck);
        // The second hit lands on a dead truck; the death count stays at one and the loot of 20 is
        // paid once.
        blast.Apply(truck);
        // The same hit drops the player's health to 0, yet the player is not marked dead.
        blast.Apply(player);

        Assert.True(truck.Dead);
        Assert.Equal(1, deaths);
        Assert.Equal(0f, truck.GetHealth());
        Assert.Equal(20u, Credits(player));
        Assert.Equal(0f, player.GetHealth());
        Assert.False(player.Dead);
    }

    [Fact]
    public void An_immortal_ground_vehicle_still_dies_at_its_goal()
    {
        CPlayer player = GameData.Start();
        Settings();
        FlyoutManager flyouts = new GameObject("flyouts").AddComponent<FlyoutManager>();
        flyouts.CurrencyFlyoutPrefab = flyouts.CloseCallBonusFlyoutPrefab = new GameObject("flyout");
        CUnit truck = GameData.Unit("VehicleArmored");
        truck.GetProto().EntityFlags.Add(eEntityFlag.Immortal);

        truck.Die();
        Assert.False(truck.Dead);
        // Reaching the goal kills the truck despite the Immortal flag and takes 1 health from the
        // player.
        truck.OnReachedGoal();
        Assert.True(truck.Dead);
        Assert.Equal(player.GetMaxHealth() - 1f, player.GetHealth());
    }

    static void Step(CEntity entity, float seconds)
    {
        // Each step advances one engine frame and then calls OnFixedUpdate on this entity
        // directly, so only its movement is driven.
        for (float t = 0f; t < seconds; t += EngineHost.FrameTime)
        {
            EngineHost.Frame();
            entity.OnFixedUpdate();
        }
    }

    [Fact]
    public void A_move_ends_once_when_its_target_dies_and_an_arrival_can_start_the_next_move()
    {
        GameData.Start();
        new GameObject("sim time", typeof(SimTime));
        GameData.Prefabs("Prefabs/Drones/DroneHacker");
        CEntity drone = CGame.Instance.SpawnEntity("DroneHacker", Vector3.zero, Quaternion.identity);
        CEntity other = CGame.Instance.SpawnEntity("DroneHacker", new Vector3(0f, 0f, 50f), Quaternion.identity);
        List<string> calls = new List<string>();
        drone.Controller.FollowEntity(other, Vector3.up, reached => calls.Add("follow " + reached));
        Step(drone, 0.5f);
        // The followed drone dies mid-move; the follow callback then fires once with false, and
        // the mover stays where it stopped.
        other.Die();
        Step(drone, 0.5f);
        Vector3 stopped = drone.GetPosition();
        Step(drone, 0.5f);
        Assert.Equal(new[] { "follow False" }, calls);
        Assert.Equal(stopped, drone.GetPosition());

        // The first arrival callback starts a second MoveTo from inside itself, and both moves
        // must finish within 6 seconds.
        drone.Controller.MoveTo(new Vector3(1f, 0f, 0f), reached =>
        {
            calls.Add("first");
            drone.Controller.MoveTo(new Vector3(3f, 0f, 0f), next => calls.Add("second"));
        });
        Step(drone, 6f);
        Assert.Equal(new[] { "follow False", "first", "second" }, calls);
    }

    [Fact]
    public void A_projectile_leads_its_target_by_the_target_speed()
    {
        Vector3 launchDir = Vector3.zero;
        Assert.True(CUtility.CalculateInterceptDirection(Vector3.zero, 5f, new Vector3(10f, 0f, 0f), Vector3.forward, 2f, ref launchDir));
        // Squaring gives 100 + 4t^2 = 25t^2, so t = sqrt(100 / 21), about 2.18. The aim is (10, 0,
        // 4.36) normalised, about (0.916, 0, 0.400); y is not checked.
        float t = Mathf.Sqrt(100f / 21f);                // |(10, 0, 2t)| = 5t
        Vector3 expected = new Vector3(10f, 0f, 2f * t).normalized;
        Assert.Equal(expected.x, launchDir.x, 4);
        Assert.Equal(expected.z, launchDir.z, 4);
    }

    /// <summary>
    /// A minimal IConditionQuery whose team and defeat answer each test sets.
    /// </summary>
    class Subject : IConditionQuery
    {
        public int Team;
        public bool Defeated;
        public int GetTeamID() { return Team; }
        public string GetName() { return "subject"; }
        public bool AllEnemiesDefeated() { return Defeated; }
    }

    [Fact]
    public void Conditions_pass_or_invert_their_query_and_fail_without_a_subject()
    {
        CPlayer player = GameData.Start();
        CConditionProto defeated = new CConditionAllEnemiesDefeatedProto();
        CConditionProto notDefeated = new CConditionAllEnemiesDefeatedProto { CompareType = eConditionCompareType.NotEqual };
        Assert.True(defeated.IsSatisfied(new Subject { Defeated = true }));
        Assert.True(notDefeated.IsSatisfied(new Subject()));
        // A null subject fails even under NotEqual, so inverting the comparison does not turn a
        // missing subject into a pass.
        Assert.False(notDefeated.IsSatisfied(null));

        CConditionProto allied = new CConditionAlliedProto();
        CConditionProto hostile = new CConditionAlliedProto { CompareType = eConditionCompareType.NotEqual };
        // The player counts as allied with team 0 and hostile to team 1.
        Assert.True(allied.IsSatisfied(player, new Subject { Team = 0 }));
        Assert.True(hostile.IsSatisfied(player, new Subject { Team = 1 }));
        Assert.False(hostile.IsSatisfied(player, null));

        CConditionProto died = new CConditionPlayerDiedProto();
        Assert.False(died.IsSatisfied(null));
        // Losing all health satisfies PlayerDied, even without a subject.
        player.AdjustHealth(-player.GetMaxHealth());
        Assert.True(died.IsSatisfied(null));
    }

    [Fact]
    public void The_tightest_medal_threshold_wins_whatever_the_list_order()
    {
        GameData.Start();
        CProgressionElementProto medals = CGame.GameDB.GetProto<CEntityProto>("Player").ProgressionElementProto;
        medals.MedalInfos.Reverse();                     // Bronze 19, Silver 5, Gold 0

        // 0 health lost earns Gold, up to 5 earns Silver, up to 19 earns Bronze, and 20 earns
        // none; the reversed list must still pick the tightest threshold that fits.
        Assert.Equal(eMedal.Gold, medals.GetMedalForHealthLost(0));
        Assert.Equal(eMedal.Silver, medals.GetMedalForHealthLost(5));
        Assert.Equal(eMedal.Bronze, medals.GetMedalForHealthLost(6));
        Assert.Equal(eMedal.None, medals.GetMedalForHealthLost(20));
    }

    [Fact]
    public void Medals_only_improve_until_the_last_map_wins_the_game()
    {
        CProgressionElement progress = GameData.Start().ProgressionElement;
        Hud();
        Assert.True(progress.GrantMedal("Map1", 3f));
        // 10 lost would only earn Bronze, so the Silver from 3 stays and false is returned; 0 lost
        // then raises it to Gold.
        Assert.False(progress.GrantMedal("Map1", 10f));
        Assert.Equal(eMedal.Silver, progress.GetMedalForMapProtoName("Map1"));
        Assert.True(progress.GrantMedal("Map1", 0f));
        Assert.Equal(eMedal.Gold, progress.GetMedalForMapProtoName("Map1"));
        Assert.False(progress.WonTheGame());
        progress.UnlockMap("Map2");
        Assert.Null(progress.GetHighestUnlockedMapName());
        Assert.True(progress.GrantMedal("Map2", 19f));
        // A medal on Map2 makes WonTheGame true.
        Assert.True(progress.WonTheGame());
    }

    /// <summary>A profile of the given version with the given maps (else Map2): each unlocked, Bronze, endless score 1234
    /// (from version 3); then the game-won panel seen (from version 4).</summary>
    static string WriteProfile(int version, params string[] maps)
    {
        string path = Path.Combine(Application.persistentDataPath, CGame.ProfileFileName);
        maps = maps.Length > 0 ? maps : new[] { "Map2" };
        using (ES2Writer writer = ES2Writer.Create(path))
        {
            writer.Write(version);
            writer.Write(maps.Length);
            // Each map record holds its name twice, two flags, the medal as an int and a third
            // flag, then the endless score from version 3 on. Version 4 adds one flag after all
            // the maps.
            foreach (string map in maps)
            {
                writer.Write(map);
                writer.Write(map);
                writer.Write(true);
                writer.Write(true);
                writer.Write((int)eMedal.Bronze);
                writer.Write(true);
                if (version >= 3)
                    writer.Write(1234);
            }
            if (version >= 4)
                writer.Write(true);
            writer.Save();
        }
        return path;
    }

    [Fact]
    public void Older_profiles_load_without_the_fields_their_version_lacks()
    {
        GameData.Start();
        WriteProfile(2);
        // The second Start reloads from the folder the first one created, where the version 2
        // profile now sits.
        CPlayer player = GameData.Start(Application.persistentDataPath);
        Assert.Equal(eMedal.Bronze, player.ProgressionElement.GetMedalForMapProtoName("Map2"));
        Assert.Equal(0, player.ProgressionElement.GetMapProgress("Map2").HighestEndlessScore);

        // Set beforehand so the test can show that a version 3 load, which has no such field,
        // leaves it true.
        player.ProgressionElement.SawGameWinPanel = true;
        using (ES2Reader reader = ES2Reader.Create(WriteProfile(3)))
        {
            // Load takes the version as an argument, so the version int must be read off the
            // stream first.
            reader.Read<int>();
            player.Load(reader, 3);
        }
        Assert.Equal(1234, player.ProgressionElement.GetMapProgress("Map2").HighestEndlessScore);
        Assert.True(player.ProgressionElement.SawGameWinPanel);
    }

    [Fact]
    public void A_saved_map_the_game_no_longer_has_is_skipped_and_the_rest_loads()
    {
        GameData.Start();
        // RemovedMap has no proto in the game, yet Map1, written after it, still loads, so the
        // skipped record's fields are read past.
        WriteProfile(4, "Map2", "RemovedMap", "Map1");
        CPlayer player = GameData.Start(Application.persistentDataPath);
        Assert.Equal(eMedal.Bronze, player.ProgressionElement.GetMedalForMapProtoName("Map2"));
        Assert.Equal(eMedal.Bronze, player.ProgressionElement.GetMedalForMapProtoName("Map1"));
        Assert.True(player.ProgressionElement.SawGameWinPanel);
    }
}
