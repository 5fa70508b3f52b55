/*
 * Plays the game end to end through EngineHost frames, one test per job. Launch clears the CGame
 * singleton, HvrApi and the resource cache, hands GameScenes.Setup the packaged app and a profile
 * folder, seeds UnityEngine.Random with 1 and loads the launcher scene. Input arrives through Tap
 * and Key, which hold a control for one frame and release it on the next, while RunFor and
 * RunUntil let game time pass. EnterMap1 and WinMap1 chain these steps from the hub. Dispose
 * clears the singleton again, so no test inherits another's game.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GALBENIX;
using InControl;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>One test per game job (10-18), each a run of the game as player/ plays it: the scenes of
/// GameScenes from the launcher on, input as a user gives it, frames from the engine host.</summary>
[Collection("Engine")]
public class GameJobTests : IDisposable
{
    /// <summary>
    /// Packed once, when the class is first used; every Launch reuses this file and only the
    /// profile folder changes.
    /// </summary>
    static readonly string package = GameData.Pack();

    /// <summary>CGame is a singleton that keeps its entities, map and handlers; a new start of the
    /// program begins without one, and no test leaves its game to the next.</summary>
    static void NoGame()
    {
        // The private static field is set to null through reflection. If the field is renamed,
        // GetField returns null and this line throws a NullReferenceException.
        typeof(CGame).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        EngineHost.Reset();
    }

    /// <summary>
    /// xUnit creates a new instance per test and disposes it afterwards, so every test ends by
    /// dropping its game and resetting the engine.
    /// </summary>
    public void Dispose() { NoGame(); }

    /// <summary>A new start of the program: a fresh engine on the packaged app and the profile folder
    /// (a new one unless given), the launcher scene loaded as player/ loads it.</summary>
    static string Launch(string profile = null)
    {
        NoGame();
        HvrApi.Reset();
        CResourceCache.Clear();
        // Without a profile, a new GUID-named path beside the package is used, so the launch has
        // no saved progress. Passing the returned path back to Launch resumes the same profile.
        profile = profile ?? Path.Combine(Path.GetDirectoryName(package), Guid.NewGuid().ToString("N"));
        GameScenes.Setup(package, profile);
        // A fixed seed makes values drawn from UnityEngine.Random repeat from run to run.
        UnityEngine.Random.InitState(1);
        EngineHost.LoadScene(GameScenes.LauncherScene);
        EngineHost.Frame();
        return profile;
    }

    static void Tap(InputControlType control)
    {
        // The control is held for exactly one frame and released on the next, so game code sees
        // one press and one release, and each tap costs two frames.
        InputManager.ActiveDevice.SetControl(control, 1f);
        EngineHost.Frame();
        InputManager.ActiveDevice.SetControl(control, 0f);
        EngineHost.Frame();
    }

    static void Key(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineHost.Frame();
        Input.SetKey(key, false);
        EngineHost.Frame();
    }

    /// <summary>Turns the head towards the object, as the player's look command does.</summary>
    static void LookAt(GameObject target)
    {
        Transform head = GameObject.Find("Camera Center").transform;
        // LookRotation aims the forward axis of Camera Center along the vector to the target's
        // position; the following frame lets the game run with the new rotation before any press.
        head.rotation = Quaternion.LookRotation(target.transform.position - head.position);
        EngineHost.Frame();
    }

    static void Use(string name)
    {
        LookAt(GameObject.Find(name));
        Tap(InputControlType.Action1);
    }

    static bool RunUntil(Func<bool> done, float seconds)
    {
        // done is checked before each frame and once more after the loop, so a condition met on
        // the last frame still counts. With seconds = 5 and a FrameTime of 0.05, the loop runs
        // about 100 frames; float rounding of the sum can add one more.
        for (float t = 0f; t < seconds && !done(); t += EngineHost.FrameTime) EngineHost.Frame();
        return done();
    }

    static string Text(string path) { return GameObject.Find(path).GetComponent<TextMeshPro>().text; }

    static CPlayer Player { get { return CGame.Instance.Player; } }

    static uint Credits { get { return Player.GetCurrency(eCurrencyType.Credits).Amount; } }

    static CUnit[] Vehicles()
    {
        // Counts only units that are alive and whose proto has the Creep entity type, reached
        // through the EntityLink on scene objects.
        return Object.FindObjectsOfType<EntityLink>().Select(l => l.Entity).OfType<CUnit>()
            .Where(u => !u.Dead && u.GetProto().EntityType == eEntityType.Creep).ToArray();
    }

    /// <summary>From the hub's main menu: the right bumper turns to Map1, A on its pedestal launches it,
    /// Start skips the intro.</summary>
    static void EnterMap1()
    {
        Tap(InputControlType.RightBumper);
        EngineHost.RunFor(1f);
        LookAt(GameObject.Find("Pedestal Map1"));
        Tap(InputControlType.Action1);
        EngineHost.RunFor(3.5f);
        Tap(InputControlType.Start);
    }

    /// <summary>Map1 from the hub to a win: a bullet tower into socket 4 (300 credits to start), the map
    /// started; a second one into socket 2 after the first kills, an anti-air tower into socket 1 before the
    /// aerial wave.</summary>
    static void WinMap1()
    {
        EnterMap1();
        // A fresh profile enters Map1 with 300 credits, and the bullet tower bought below takes
        // 100 of them.
        Assert.Equal(300u, Credits);
        Use("Socket4");
        Assert.Equal("BulletTower", GameObject.Find("Socket4").GetComponent<TowerSocket>().Tower.GetProto().Name);
        Assert.Equal(200u, Credits);
        Tap(InputControlType.Start);
        EngineHost.RunFor(9f);
        // Nine seconds after Start, at least one destroyed vehicle has dropped currency, lifting
        // credits above 200.
        Assert.True(Credits > 200u, "no vehicle destroyed dropped currency");
        Use("Socket2");
        EngineHost.RunFor(12f);
        Assert.True(Player.GetHealth() < 10f, "no vehicle reached the goal");
        // The left bumper is tapped before socket 1 is used, and socket 1 then holds an
        // AntiAirTower rather than the bullet tower placed in socket 4.
        Tap(InputControlType.LeftBumper);
        Use("Socket1");
        Assert.Equal("AntiAirTower", GameObject.Find("Socket1").GetComponent<TowerSocket>().Tower.GetProto().Name);
        // The win may take up to 30 seconds of game time; RunUntil stops as soon as the map state
        // is Won.
        Assert.True(RunUntil(() => CGame.Instance.CurrentMap.State == eMapState.Won, 30f));
    }

    [Fact]
    public void Job10_launch_shows_the_logo_fades_and_loads_the_hub_with_protos_and_profile()
    {
        Launch();
        Assert.True(GameObject.Find("Company Logo").activeSelf);
        Assert.Null(GameObject.Find("Game Logo"));
        EngineHost.RunFor(3.5f);
        float alpha = GameObject.Find("LeftEye").GetComponent<OVRScreenFade>().currentAlpha;
        // At 3.5 seconds the left eye's fade alpha lies strictly between its end values, so the
        // fade is still under way.
        Assert.InRange(alpha, 0.1f, 0.9f);
        Assert.NotNull(CGame.Instance.Player);
        EngineHost.RunFor(1f);

        Assert.Null(GameObject.Find("Launcher"));
        Assert.NotNull(HubController.Instance);
        // The count of entity protos must equal the number of files in the source Proto/Entities
        // folder.
        Assert.Equal(Directory.GetFiles(Path.Combine(GameData.Source(), "Proto", "Entities")).Length, CGame.GameDB.EntityProtos.Count);
        Assert.Equal(2, CGame.GameDB.MapProtos.Count);
        CProgressionElement progress = Player.ProgressionElement;
        Assert.True(progress.IsMapUnlocked("Map1"));
        Assert.False(progress.IsMapUnlocked("Map2"));
    }

    [Fact]
    public void Job11_hub_opens_and_closes_a_panel_moves_to_map1_refuses_locked_map2_and_starts_map1()
    {
        Launch();
        EngineHost.RunFor(5f);
        Use("Planet/UIHub/MainPanel/Towers");
        Assert.True(GameObject.Find("Planet/UIHub/Towers Panel").activeSelf);
        // GameObject.Find only returns active objects, so null means the main panel was hidden or
        // removed while the towers panel is open.
        Assert.Null(GameObject.Find("Planet/UIHub/MainPanel"));
        Assert.NotEmpty(Object.FindObjectsOfType<UIProtoTowerDetails>());
        Tap(InputControlType.Action2);
        Assert.NotNull(GameObject.Find("Planet/UIHub/MainPanel"));
        Assert.Null(GameObject.Find("Planet/UIHub/Towers Panel"));

        Tap(InputControlType.RightBumper);
        Assert.Equal(0, HubController.Instance.CurrentlySelectedMapID);
        // A second right bumper leaves the selection at 0, because Map2 is still locked.
        Tap(InputControlType.RightBumper);
        Assert.Equal(0, HubController.Instance.CurrentlySelectedMapID);
        Assert.False(HubController.Instance.GetMapItem(1).MapUnlocked);
        Assert.Null(GameObject.Find("Map2 Selectables"));

        EngineHost.RunFor(1f);
        LookAt(GameObject.Find("Pedestal Map1"));
        Tap(InputControlType.Action1);
        EngineHost.RunFor(3.5f);
        Assert.Equal("Map1", CGame.Instance.CurrentMap.Proto.Name);
        Assert.Equal(eMapMode.Normal, CGame.Instance.CurrentMap.MapMode);
    }

    [Fact]
    public void Job11_back_with_the_stick_held_a_move_off_during_the_launch_fade_and_map1_first_chosen_without_a_medal()
    {
        Launch();
        EngineHost.RunFor(5f);
        Tap(InputControlType.RightBumper);
        Assert.Null(GameObject.Find("FX hub medal award(Clone)"));
        Assert.False(Player.ProgressionElement.GetMapProgress("Map1").SawMedalHubVisuals);
        EngineHost.RunFor(1f);

        // The stick is held right through the Escape press, yet the selection must end at -1 and
        // not be moved by the stick.
        InputManager.ActiveDevice.SetControl(InputControlType.LeftStickX, 1f);
        Key(KeyCode.Escape);
        InputManager.ActiveDevice.SetControl(InputControlType.LeftStickX, 0f);
        EngineHost.Frame();
        Assert.Equal(-1, HubController.Instance.CurrentlySelectedMapID);
        Tap(InputControlType.RightBumper);
        Assert.Equal(0, HubController.Instance.CurrentlySelectedMapID);

        EngineHost.RunFor(1f);
        LookAt(GameObject.Find("Pedestal Map1"));
        Tap(InputControlType.Action1);
        // Action2 arrives 0.3 seconds into the launch, and the assertion below requires Map1 to
        // load anyway.
        EngineHost.RunFor(0.3f);
        Tap(InputControlType.Action2);
        EngineHost.RunFor(3.5f);
        // With ?. a map that never loaded fails the comparison against null instead of throwing.
        Assert.Equal("Map1", CGame.Instance.CurrentMap?.Proto.Name);
    }

    [Fact]
    public void Job12_map1_is_won_with_towers_bought_currency_dropped_and_health_lost_at_the_goal()
    {
        Launch();
        EngineHost.RunFor(5f);
        WinMap1();
        // Some health was lost at the goal, but 1 to 9 of the starting 10 remain.
        Assert.InRange(Player.GetHealth(), 1f, 9f);
        Assert.Empty(Vehicles());
    }

    public class FixedSteps : MonoBehaviour
    {
        public readonly System.Collections.Generic.List<float> Steps = new System.Collections.Generic.List<float>();
        /// <summary>
        /// Records the fixed step that SimTime reports on each FixedUpdate call.
        /// </summary>
        void FixedUpdate() { Steps.Add(SimTime.deltaFixedTime); }
    }

    [Fact]
    public void Job12_sim_time_steps_evenly_with_several_fixed_updates_a_frame_and_fast_forward_keeps_a_pause()
    {
        NoGame();
        // Frames of 0.05 seconds hold two or three fixed steps of 0.02, since 0.05 / 0.02 = 2.5.
        EngineHost.FrameTime = 0.05f;
        new GameObject("SimTime", typeof(SimTime));
        FixedSteps fixedSteps = new GameObject("Steps").AddComponent<FixedSteps>();
        EngineHost.RunFor(0.5f);
        // The first two recorded steps are skipped; every later step must equal 0.02 to four
        // decimal places.
        Assert.All(fixedSteps.Steps.Skip(2), step => Assert.Equal(0.02f, step, 4));

        SimTime.Pause();
        // Fast forward toggled while paused keeps the time scale at 0; Resume then applies it,
        // giving 2.
        SimTime.ToggleFastForward();
        Assert.Equal(0f, Time.timeScale);
        SimTime.Resume();
        Assert.Equal(2f, Time.timeScale);
        SimTime.Reset();
    }

    [Fact]
    public void Job13_endless_round_two_brings_tougher_vehicles_and_a_drone_back_then_the_endless_score()
    {
        Launch();
        EngineHost.RunFor(5f);
        WinMap1();
        Use("HUD/Quit");
        EngineHost.RunFor(3f);
        Use("Endless Button");
        LookAt(GameObject.Find("Pedestal Map1"));
        Tap(InputControlType.Action1);
        EngineHost.RunFor(3.5f);
        Tap(InputControlType.Start);
        CMap map = CGame.Instance.CurrentMap;
        // The Endless button turned this launch into an endless run, which starts with three
        // drones.
        Assert.True(map.Endless);
        Assert.Equal(3, Player.NumDronesRemaining);
        Use("Socket4");
        Use("Socket2");
        Tap(InputControlType.Start);
        Assert.True(RunUntil(() => Vehicles().Length > 0, 5f));
        LookAt(Vehicles()[0].GetGameObject().transform.Find("Selectable").gameObject);
        Tap(InputControlType.Action1);
        // Sending one drone at a vehicle leaves two.
        Assert.Equal(2, Player.NumDronesRemaining);

        Assert.True(RunUntil(() => map.CurrentRoundIndex == 1, 90f));
        // Reaching round index 1, the second round, restores the drones to three.
        Assert.Equal(3, Player.NumDronesRemaining);
        Assert.True(RunUntil(() => Vehicles().Length > 0, 10f));
        Assert.Equal(90f, Vehicles()[0].GetMaxHealth());          // 30 x 3 in round two
        Assert.True(RunUntil(() => map.State == eMapState.Lost, 120f));
        int score = Player.ProgressionElement.GetMapProgress("Map1").HighestEndlessScore;
        // The endless run lasts until the map is lost; the best score must exceed one million and
        // bring up the New Record object.
        Assert.True(score > 1000000, "score " + score);
        Assert.NotNull(GameObject.Find("New Record"));
        Use("HUD/Quit");
        EngineHost.RunFor(3f);
        // Both sides format with N0, which uses the current culture's group separator, so the
        // comparison holds in any culture.
        Assert.Equal(score.ToString("N0"), Text("Planet/Pedestal Map1/Map1 Selectables/Endless/Best Score/Visual/Score"));
    }

    [Fact]
    public void Job14_a_drone_hacks_a_vehicle_energy_fills_and_the_bombard_fires_where_the_player_looks()
    {
        Launch();
        EngineHost.RunFor(5f);
        EnterMap1();
        Use("Socket5");
        Use("Socket4");
        Tap(InputControlType.Start);
        Assert.True(RunUntil(() => Vehicles().Length > 0, 5f));
        CUnit car = Vehicles()[0];
        LookAt(car.GetGameObject().transform.Find("Selectable").gameObject);
        Tap(InputControlType.Action1);
        Assert.Equal(1, Player.NumDronesRemaining);
        Assert.True(RunUntil(() => car.AbilityElement.IsRunningAbilityOfType<CAbilityHackedDebuff>(), 10f));

        // Energy is read as a fraction of its maximum. It must fill within 40 seconds, after which
        // the activation help appears.
        Assert.True(RunUntil(() => Player.StatElement.GetStatFraction<CStatEnergy>() >= 1f, 40f));
        Assert.NotNull(GameObject.Find("Activation Help"));
        // Action3 starts the bombard power; the look and Action1 that follow aim it at the vehicle
        // in view.
        Tap(InputControlType.Action3);
        Assert.True(Player.UsingVRPower);
        Assert.True(UIVRPowerBombardHUD.Instance.Showing);
        Assert.True(RunUntil(() => Vehicles().Length > 0, 10f));
        CUnit target = Vehicles()[0];
        LookAt(target.GetGameObject().transform.Find("Selectable").gameObject);
        Tap(InputControlType.Action1);
        EngineHost.RunFor(0.2f);
        Assert.True(target.Dead);
    }

    [Fact]
    public void Job15_a_won_map_gives_a_medal_and_unlocks_the_next_and_a_new_start_loads_them_to_play_map2()
    {
        string profile = Launch();
        EngineHost.RunFor(5f);
        WinMap1();
        Assert.Equal(eMedal.Silver, Player.ProgressionElement.GetMedalForMapProtoName("Map1"));
        Assert.True(Player.ProgressionElement.IsMapUnlocked("Map2"));

        // The second launch reuses the first profile folder, so the medal and the unlock must be
        // read back from disk.
        Launch(profile);
        EngineHost.RunFor(5f);
        Assert.Equal(eMedal.Silver, Player.ProgressionElement.GetMedalForMapProtoName("Map1"));
        Assert.True(Player.ProgressionElement.IsMapUnlocked("Map2"));
        Tap(InputControlType.RightBumper);
        EngineHost.RunFor(1f);
        Use("Next Map");
        Assert.Equal(1, HubController.Instance.CurrentlySelectedMapID);

        EngineHost.RunFor(1f);
        LookAt(GameObject.Find("Pedestal Map2"));
        Tap(InputControlType.Action1);
        EngineHost.RunFor(3.5f);
        Tap(InputControlType.Start);
        // Looking at each of these Map2 sockets must mark its Selectable as selected.
        foreach (int i in new[] { 1, 2, 4, 5 })
        {
            LookAt(GameObject.Find("Socket" + i));
            Assert.True(GameObject.Find("Socket" + i + "/Selectable").GetComponent<Selectable>().Selected, "Socket" + i);
        }
        // After the left bumper, socket 4 on Map2 takes a ChargerTower, and a shockwave effect
        // must appear within 30 seconds of Start.
        Tap(InputControlType.LeftBumper);
        Use("Socket4");
        Assert.Equal("ChargerTower", GameObject.Find("Socket4").GetComponent<TowerSocket>().Tower.GetProto().Name);
        Tap(InputControlType.Start);
        Assert.True(RunUntil(() => GameObject.Find("FX shockwave(Clone)") != null, 30f));
    }

    [Fact]
    public void Job16_hud_follows_currency_health_and_waves_and_a_flyout_shows_the_cost()
    {
        Launch();
        EngineHost.RunFor(5f);
        EnterMap1();
        LookAt(GameObject.Find("Socket4"));
        // After 1.1 seconds of looking at socket 4, the cost panel of its placement reticle must
        // sit within 15 degrees of the head's forward direction.
        EngineHost.RunFor(1.1f);
        Transform head = GameObject.Find("Camera Center").transform;
        Vector3 panel = GameObject.Find("Socket4/Selectable/Placement Reticle(Clone)/Tower Info/Tower Cost").transform.position;
        Assert.InRange(Vector3.Angle(head.forward, panel - head.position), 0f, 15f);
        Tap(InputControlType.Action1);
        // The purchase shows a -100 flyout. 0.6 seconds later the HUD reads 200 credits (300 -
        // 100) and the starting health of 10.
        Assert.Contains("-100", Object.FindObjectsOfType<UIFlyout>().Select(f => f.AmountTextLabel.text));
        EngineHost.RunFor(0.6f);
        Assert.Equal("200", Text("HUD/Displays/Credits/CurrencyText"));
        Assert.Equal("10", Text("HUD/Displays/Health"));
        Tap(InputControlType.Start);
        Assert.Equal("1", Text("HUD/Displays/Waves/Visual/Current Wave"));
        Assert.True(RunUntil(() => Player.GetHealth() < 10f, 20f));
        EngineHost.RunFor(0.6f);
        // Once health has dropped, the HUD text must equal the float's ToString output, and the
        // credits text must equal the exact amount.
        Assert.Equal(Player.GetHealth().ToString(), Text("HUD/Displays/Health"));
        Assert.Equal(Credits.ToString(), Text("HUD/Displays/Credits/CurrencyText"));
        Assert.Equal("2", Text("HUD/Displays/Waves/Visual/Current Wave"));
        Assert.Equal("3", Text("HUD/Displays/Waves/Visual/Max Waves"));

        MeshFilter missile = GameObject.Find("Tower Visual Missile(Clone)").GetComponent<MeshFilter>();
        // The missile tower's mesh name tracks its state: default, hovered once looked at, and
        // selected hovered after the press.
        Assert.Equal("MissileTower default", missile.sharedMesh.name);
        LookAt(missile.gameObject);
        Assert.Equal("MissileTower hovered", missile.sharedMesh.name);
        Tap(InputControlType.Action1);
        Assert.Equal("MissileTower selected hovered", missile.sharedMesh.name);
    }

    [Fact]
    public void Job16_a_credits_display_started_on_an_unchanged_amount_shows_it_and_a_second_hud_leaves_the_first()
    {
        Launch();
        EngineHost.RunFor(5f);
        EnterMap1();
        // The copy is created while credits sit unchanged at 300, and after one frame it must
        // already show 300 without waiting for a change.
        UICurrencyDisplay credits = new GameObject("Credits Copy").AddComponent<UICurrencyDisplay>();
        credits.CurrencyType = eCurrencyType.Credits;
        credits.CurrencyText = credits.gameObject.AddComponent<TextMeshPro>();
        EngineHost.Frame();
        Assert.Equal("300", credits.CurrencyText.text);

        UIHUDController hud = UIHUDController.Instance;
        new GameObject("HUD Copy").AddComponent<UIHUDController>();
        // Instance keeps pointing at the first HUD controller after a second one is added.
        Assert.Same(hud, UIHUDController.Instance);
    }

    [Fact]
    public void Job17_back_button_confirms_quit_in_the_hub_and_leaves_a_map_and_the_launch_fades_the_camera()
    {
        Launch();
        EngineHost.RunFor(5f);
        Tap(InputControlType.RightBumper);
        // Escape with a map selected prints the cursor reset and returns the selection to -1. Back
        // on the main menu 1.5 seconds later, the same key asks to confirm quitting.
        Assert.Contains("cursor reset", HeadsetTests.Printed(() => Key(KeyCode.Escape)));
        Assert.Equal(-1, HubController.Instance.CurrentlySelectedMapID);
        EngineHost.RunFor(1.5f);
        Assert.Contains("confirm quit", HeadsetTests.Printed(() => Key(KeyCode.Escape)));
        Tap(InputControlType.RightBumper);

        LookAt(GameObject.Find("Pedestal Map1"));
        Tap(InputControlType.Action1);
        EngineHost.RunFor(1.5f);
        Material fade = GameObject.Find("Fade Overlay").GetComponent<Renderer>().material;
        // 1.5 seconds into the launch, the alpha of the Fade Overlay colour lies between 0.3 and
        // 0.7.
        Assert.InRange(fade.GetColor(Shader.PropertyToID("_Color")).a, 0.3f, 0.7f);
        EngineHost.RunFor(3f);
        Tap(InputControlType.Start);
        Key(KeyCode.Escape);
        // Inside a map, the first Escape shows the Exit Prompt under Camera Center, so the prompt
        // moves with the head. The second Escape returns to the hub.
        Assert.Equal("Camera Center", GameObject.Find("Exit Prompt").transform.parent.parent.name);
        Key(KeyCode.Escape);
        EngineHost.Frame();
        Assert.Null(CGame.Instance.CurrentMap);
        Assert.NotNull(HubController.Instance);
    }

    [Fact]
    public void Job17_a_help_cycler_first_shown_long_after_startup_keeps_each_entry_for_its_duration()
    {
        Launch();
        // 30 seconds pass before the Controls panel is first opened, so the cycler starts long
        // after the game clock began.
        EngineHost.RunFor(30f);
        Use("Planet/UIHub/MainPanel/Controls");
        Transform controls = GameObject.Find("Planet/UIHub/Controls Panel").transform;
        // Joins, in child order, the names of the active children that end in " Controls".
        Func<string> shown = () => string.Join(",", Enumerable.Range(0, controls.childCount).Select(controls.GetChild)
            .Where(c => c.name.EndsWith(" Controls") && c.gameObject.activeSelf).Select(c => c.name));
        string first = shown();
        // For 60 frames after the panel opens, the shown entries must not change.
        for (int i = 0; i < 60; i++)
        {
            EngineHost.Frame();
            Assert.Equal(first, shown());
        }
    }

    [Fact]
    public void Job18_detached_children_come_back_but_not_one_destroyed_while_detached()
    {
        NoGame();
        GameObject missile = new GameObject("Missile");
        GameObject trail = new GameObject("Trail", typeof(DetachHelper));
        trail.transform.parent = missile.transform;
        GameObject sparks = new GameObject("Sparks", typeof(DetachHelper));
        sparks.transform.parent = missile.transform;
        // PreDisable runs before the missile is deactivated, and the trail is destroyed while the
        // missile is inactive.
        missile.AddComponent<AutoDetachChildren>().PreDisable();
        missile.SetActive(false);
        Object.DestroyImmediate(trail);
        missile.SetActive(true);
        // On reactivation only the surviving sparks return under the missile, which leaves exactly
        // one child.
        Assert.Same(missile.transform, sparks.transform.parent);
        Assert.Equal(1, missile.transform.childCount);
    }

    [Fact]
    public void Job18_scene_helpers_rotate_unparent_reveal_text_announce_waves_and_self_destruct()
    {
        Launch();
        EngineHost.RunFor(5f);
        Transform moon = GameObject.Find("Moon").transform;
        Quaternion before = moon.localRotation;
        Assert.Null(GameObject.Find("Clouds").transform.parent);
        EngineHost.RunFor(1f);
        // Over one second the moon turns between 8 and 12 degrees.
        Assert.InRange(Quaternion.Angle(before, moon.localRotation), 8f, 12f);

        Tap(InputControlType.RightBumper);
        EngineHost.RunFor(1f);
        LookAt(GameObject.Find("Pedestal Map1"));
        Tap(InputControlType.Action1);
        EngineHost.RunFor(3f);
        TextMeshPro intro = GameObject.Find("Intro Text").GetComponent<TextMeshPro>();
        // Three seconds into the launch the intro is partly revealed: at least one character is
        // visible, but not all of them.
        Assert.InRange(intro.maxVisibleCharacters, 1, intro.text.Length - 1);
        Assert.True(RunUntil(() => GameObject.Find("HUD/Continue") != null, 10f));
        Assert.Equal(intro.text.Length, intro.maxVisibleCharacters);

        Tap(InputControlType.Start);
        Assert.NotNull(GameObject.Find("Land Spawner/Incoming/Visual"));
        // Three uses on socket 4 place a tower and then act on it twice more; the upgrade effect
        // must appear and be inactive 1.1 seconds later.
        Use("Socket4");
        Use("Socket4");
        Use("Socket4");
        GameObject fx = GameObject.Find("FX upgrade(Clone)");
        Assert.NotNull(fx);
        EngineHost.RunFor(1.1f);
        Assert.False(fx.activeSelf);

        Tap(InputControlType.Start);
        Material light = GameObject.Find("Land Goal/Warning/LightRenderer").GetComponent<Renderer>().material;
        Color lit = light.GetColor(Shader.PropertyToID("_Color"));
        EngineHost.RunFor(0.2f);
        // The warning light at the goal must change colour within 0.2 seconds after the wave
        // starts.
        Assert.NotEqual(lit, light.GetColor(Shader.PropertyToID("_Color")));
    }
}
