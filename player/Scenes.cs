// The game's scenes and prefabs, built in code as the engine would load them from the scene and prefab files.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using GALBENIX;
using TMPro;
using UnityEngine;

/// <summary>
/// The engine's side of the game: the app package, the phone's paths, and every scene and prefab
/// the game's code loads, each holding the project's components with the references their code reads.
/// Missing art is a blank object. Call Pack, then Setup, then EngineHost.LoadScene(LauncherScene).
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// Scene name that Setup registers for the Launcher builder; the caller loads it first, after
    /// Pack and Setup.
    /// </summary>
    public const string LauncherScene = "launcher";
    /// <summary>
    /// Each name is a scene name registered with the shared Map builder and a proto name given to a
    /// hub pedestal. Its length also decides how many of the hub's seven slots get a pedestal,
    /// which pedestals lose a Previous or Next arrow, and which intro prefabs are registered.
    /// </summary>
    public static readonly string[] Maps = { "Map1", "Map2" };

    /// <summary>
    /// Each name gives two prefabs: "Prefabs/Towers/BulletTower" and a UI visual with every "Tower"
    /// removed from the name, so "BulletTower" becomes "Prefabs/UI/Tower Visual Bullet".
    /// </summary>
    static readonly string[] Towers = { "BulletTower", "MissileTower", "RailgunTower", "FrostTower", "AntiAirTower", "PlasmaTower", "MortarTower", "ChargerTower" };
    /// <summary>
    /// Each name gives a vehicle prefab and one hidden wave icon on the map HUD's wave display;
    /// only "VehicleFast" also gets MotorbikeVisuals.
    /// </summary>
    static readonly string[] Vehicles = { "VehicleStandard", "VehicleFast", "VehicleSoaker", "VehicleArmored", "VehicleAerialStandard", "VehicleZoomer", "VehicleCargo", "VehicleBoss1", "VehicleBoss2", "VehicleBoss3", "VehicleBoss4" };
    /// <summary>
    /// Each name gives a projectile prefab; only "ProjectileMissile" gets a trail child.
    /// </summary>
    static readonly string[] Projectiles = { "ProjectileMissile", "ProjectileFlak", "ProjectileMortarShell", "ProjectileTrain", "ProjectileBus" };
    // One-shot effects go back to the pool after a second.
    static readonly string[] OneShotFX = { "FX vehicle explosion", "FX impact", "FX loot", "FX vehicle landed", "FX ice explode", "FX sell", "FX upgrade",
        "FX bullet burst", "FX missile launch", "FX flak launch", "FX mortar launch", "FX railgun charge", "FX railgun end", "FX nitro", "FX frost",
        "FX hub medal award", "FX hub level unlock" };
    /// <summary>
    /// One material shared by every road piece of every map scene build, so the pieces all carry
    /// the same material object.
    /// </summary>
    static readonly Material RoadMaterial = new Material((Shader)null) { name = "Road" };
    /// <summary>
    /// A flat quad 8 units along x (-4 to 4) and 3 along z (-1.5 to 1.5). The triangles run
    /// clockwise seen from above, which Unity draws as the front face, so the road shows to the
    /// raised map camera. Four pieces placed 8 apart meet edge to edge.
    /// </summary>
    static readonly Mesh RoadMesh = new Mesh
    {
        name = "Road piece",
        vertices = new[] { new Vector3(-4f, 0f, -1.5f), new Vector3(4f, 0f, -1.5f), new Vector3(4f, 0f, 1.5f), new Vector3(-4f, 0f, 1.5f) },
        triangles = new[] { 0, 2, 1, 0, 3, 2 }
    };
    /// <summary>
    /// Map states in which the tower select buttons are active: before the start, while running and
    /// while paused.
    /// </summary>
    static readonly eMapState[] InPlay = { eMapState.NotStarted, eMapState.Running, eMapState.Paused };
    /// <summary>
    /// States for the Quit and Replay buttons; Paused is included, so the player can also quit or
    /// replay partway through a map.
    /// </summary>
    static readonly eMapState[] Ended = { eMapState.Paused, eMapState.Won, eMapState.Lost };

    /// <summary>Packs a StreamingAssets folder into an app package: a zip with its files under assets/.</summary>
    public static void Pack(string streamingAssets, string package)
    {
        // Create mode opens the package as a new file and fails if one is already there, so any
        // earlier package is removed first; File.Delete does nothing when the file is absent.
        File.Delete(package);
        // Files are added in ordinal path order, so the entry order stays the same from run to run
        // whatever order the file system lists them in. Backslashes become forward slashes, as zip
        // entry names need: "sub\a.txt" is stored as "assets/sub/a.txt", the folder that
        // streamingAssetsPath points into in Setup.
        using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Create))
            foreach (string f in Directory.GetFiles(streamingAssets, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                zip.CreateEntryFromFile(f, "assets/" + Path.GetRelativePath(streamingAssets, f).Replace('\\', '/'));
    }

    /// <summary>Points the application at the package and the profile folder, as on the phone, sizes
    /// the display as the headset's eye, and registers every prefab and scene.</summary>
    public static void Setup(string package, string profileDir)
    {
        // Makes the profile folder if it is missing; an existing folder is left as it is.
        Directory.CreateDirectory(profileDir);
        Application.platform = RuntimePlatform.Android;
        Application.dataPath = package;
        // Android's jar URL form: the package path, then "!/assets", matching the assets/ prefix
        // that Pack gives every entry, so streaming assets are read from inside the package.
        Application.streamingAssetsPath = "jar:file://" + package + "!/assets";
        Application.persistentDataPath = profileDir;
        // Square, so both dimensions stay the same whichever way the code reading them treats
        // width and height.
        Screen.width = Screen.height = 1440;     // the headset's eye buffer
        // The scene builders call Res on these prefab paths when they run, so the prefabs are
        // registered here, before any scene can load.
        Prefabs();
        EngineHost.RegisterScene(LauncherScene, Launcher);
        // The global:: prefix is needed because inside this class the name Launcher means the
        // scene-building method of that name, not the type that holds HubSceneName.
        EngineHost.RegisterScene(global::Launcher.HubSceneName, Hub);
        // Every map name shares one builder, so all maps get the same layout.
        foreach (string map in Maps) EngineHost.RegisterScene(map, Map);
    }

    // ---- builders

    static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false, the position set next is relative to the parent; with a
        // null parent the object sits at the scene root and the position is in world space.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static GameObject Hidden(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject go = Obj(name, parent, x, y, z);
        // Objects made under a hidden one stay hidden with it until it is activated.
        go.SetActive(false);
        return go;
    }

    static TextMeshPro Text(string name, Transform parent, string text = "", float x = 0f, float y = 0f, float z = 0f)
    {
        TextMeshPro t = Obj(name, parent, x, y, z).AddComponent<TextMeshPro>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// The as cast gives null when nothing is loaded at the path or the loaded object isn't a
    /// GameObject.
    /// </summary>
    static GameObject Res(string path) { return Resources.Load(path) as GameObject; }

    /// <summary>
    /// build receives the prefab's root object; the registered object is returned.
    /// </summary>
    static GameObject Prefab(string path, Action<GameObject> build) { return EngineHost.RegisterPrefab(path, build); }

    /// <summary>Adds a component, lets the caller set its fields, then fills the rest of its unset
    /// references as a scene designer would: a child object per field, named after the field
    /// (prefab fields and the listed ones stay empty; arrays start empty).</summary>
    static T Add<T>(GameObject go, Action<T> set = null, string keepEmpty = "") where T : Component
    {
        // The caller's setter runs before the filling loop, and the loop skips every field that
        // isn't null, so whatever the setter assigns is kept.
        T c = go.AddComponent<T>();
        if (set != null) set(c);
        // Only public instance fields are filled; properties and non-public fields are left
        // untouched.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            // Fields declared in any assembly other than the game's, such as those inherited from
            // engine types, are skipped, as is every field that already holds a value.
            if (f.DeclaringType.Assembly != typeof(CGame).Assembly || f.GetValue(c) != null) continue;
            // Null array fields become zero-length arrays. This runs before the Prefab and
            // keepEmpty test, so a listed array field still ends up as an empty array rather than
            // null.
            if (t.IsArray) { f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0)); continue; }
            // Any field whose name contains "Prefab" stays null, for example TowerInfoPrefab or
            // ReticlePrefab. keepEmpty is a comma-separated list of exact field names with no
            // spaces, such as "SelectedVisual,ConfirmLabel,ConfirmObject".
            if (f.Name.Contains("Prefab") || keepEmpty.Split(',').Contains(f.Name)) continue;
            // Each match takes a new child named after the field. The type must match exactly, so
            // other field types, such as materials, colours, meshes or other components, are left
            // as they were.
            if (t == typeof(GameObject)) f.SetValue(c, Obj(f.Name, go.transform));
            else if (t == typeof(Transform)) f.SetValue(c, Obj(f.Name, go.transform).transform);
            else if (t == typeof(Renderer)) f.SetValue(c, Obj(f.Name, go.transform).AddComponent<MeshRenderer>());
            else if (t == typeof(TextMeshPro) || t == typeof(TextMesh) || t == typeof(MeshRenderer) || t == typeof(SpriteRenderer) || t == typeof(Projector))
                f.SetValue(c, Obj(f.Name, go.transform).AddComponent(t));
        }
        return c;
    }

    /// <summary>A gaze target: a sphere on the Selectable layer with its activation commands
    /// ("Command" or "Command=gamepad hint").</summary>
    static T Sel<T>(Transform parent, string name, float radius, params string[] commands) where T : Selectable
    {
        // The gaze sphere is a child of parent at its origin, so callers that need an offset move
        // the returned component's transform.
        GameObject go = Obj(name, parent);
        go.layer = LayerMask.NameToLayer("Selectable");
        go.AddComponent<SphereCollider>().radius = radius;
        // The commands are set inside the setter, so Add keeps them. "PlaceTower=Build" gives the
        // command "PlaceTower" shown as "Build"; "HubQuitGame" with no '=' uses the same text for
        // both. Passing no commands gives an empty array.
        return Add<T>(go, s => s.ActivationCommands = commands.Select(c => new SelectableActivationCommand
        {
            ActivationCommand = c.Split('=')[0],
            ActivationCommandDisplayString = c.Contains('=') ? c.Split('=')[1] : c
        }).ToArray());
    }

    /// <summary>A world button: a labelled visual and a Selectable child, active in the given map states (all when none).</summary>
    static UIWorldButton Button(Transform parent, string name, float x, float y, float z, eMapState[] states, params string[] commands)
    {
        // The button's root sits at the given position; the gaze sphere is a 0.6-radius child at
        // its centre.
        GameObject go = Obj(name, parent, x, y, z);
        Sel<Selectable>(go.transform, "Selectable", 0.6f, commands);
        return Add<UIWorldButton>(go, b =>
        {
            b.Visual = Obj("Visual", go.transform);
            // The label shows the button's own name, such as "Play" or "Quit".
            b.MainTextLabel = Text("Label", b.Visual.transform, name);
            b.ActiveMapStates = states;
        }, "SelectedVisual,ConfirmLabel,ConfirmObject");
    }

    /// <summary>
    /// Finds the object by name, so Rig must already have run in the scene being built.
    /// GameObject.Find skips inactive objects and returns the first match.
    /// </summary>
    static OVRScreenFade Eye(string name) { return GameObject.Find(name).GetComponent<OVRScreenFade>(); }

    // ---- parts every scene holds

    /// <summary>The game's persistent object: sim time, settings and the hook that drives CGame. It
    /// comes with the launcher and survives scene loads; a scene started on its own makes one.</summary>
    static void Persistent()
    {
        GameObject go = Obj("GameHook");
        // Every component the hook object carries goes on this one root object.
        go.AddComponent<SimTime>();
        Add<GameSettings>(go);
        Add<GameHook>(go, h =>
        {
            // The medal materials have no shader; they are named only.
            h.BronzeMedalMat = new Material((Shader)null) { name = "Bronze medal" };
            h.SilverMedalMat = new Material((Shader)null) { name = "Silver medal" };
            h.GoldMedalMat = new Material((Shader)null) { name = "Gold medal" };
            // These prefabs come from the Prefabs registrations, so Setup must run before any
            // scene builds.
            h.HubMedalAwardPrefab = Res("Prefabs/FX/FX hub medal award");
            h.HubLevelUnlockPrefab = Res("Prefabs/FX/FX hub level unlock");
            h.IngameMedalAwardPrefab = Res("Prefabs/UI/Ingame Medal Award");
            h.GamepadHelpPrefab = Res("Prefabs/UI/Gamepad Help");
        });
    }

    /// <summary>The headset rig (the SDK's HVRCamera with its eye and UI cameras, debug and input
    /// components, camera settings), the screen fades, the camera manager, flyouts, the back-button
    /// handler and the ground.</summary>
    static Transform Rig(Vector3 position, Quaternion rotation)
    {
        // The SDK call builds the rig; the Find below expects a direct child named "Camera
        // Center", and every later step that uses center depends on it.
        GameObject rig = HVRRenderMgrCore.CreateHVRCamera();
        rig.transform.position = position;
        rig.transform.rotation = rotation;
        Transform center = rig.transform.Find("Camera Center");
        rig.AddComponent<HVRDfx>();
        rig.AddComponent<HVRInputManager>();
        Add<SetHVRCameraSettingsOnStart>(rig, s =>
        {
            s.clearFlags = CameraClearFlags.SolidColor;
            s.solidColor = new Color(0.05f, 0.05f, 0.1f, 1f);
            s.nearClipPlane = 0.05f;
            s.farClipPlane = 500f;
            s.fieldOfView = 96f;
        });
        // The fade objects are named LeftEye and RightEye so Eye() can find them by name; each
        // fades over one second.
        Obj("LeftEye", center.Find("Left Camera")).AddComponent<OVRScreenFade>().fadeTime = 1f;
        Obj("RightEye", center.Find("Right Camera")).AddComponent<OVRScreenFade>().fadeTime = 1f;
        Add<MouseLook>(center.gameObject);
        // A renderer 0.1 in front of the head, handed to CameraManager as its only fade renderer.
        Renderer fade = Obj("Fade Overlay", center, 0f, 0f, 0.1f).AddComponent<MeshRenderer>();
        Obj("RightController", rig.transform, 0.2f, -0.5f, 0.3f);
        // CameraManager receives one root, one camera transform and one fade renderer, all from
        // this rig.
        Add<CameraManager>(Obj("CameraManager"), c =>
        {
            c.CameraRootObjects = new[] { rig };
            c.CameraTransforms = new[] { center };
            c.FadeRenderers = new[] { fade };
        });
        Add<FlyoutManager>(Obj("FlyoutManager"), f =>
        {
            f.CurrencyFlyoutPrefab = Res("Prefabs/UI/Flyout Currency");
            f.CloseCallBonusFlyoutPrefab = Res("Prefabs/UI/Flyout Close Call");
        });
        // Hub finds this object by name later and hands its OVRPlatformMenu to HubController.
        Obj("PlatformMenu").AddComponent<OVRPlatformMenu>();
        // A box 200 wide and deep and 1 high, centred at y = -0.5, so its top face lies at y = 0,
        // the level of the land road and the sockets.
        Obj("Ground", null, 0f, -0.5f, 0f).AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        // Map uses the returned centre's parent, the rig root, to re-parent its exit prompt.
        return center;
    }

    // ---- scenes

    static void Launcher()
    {
        // The hook is made without checking for one, unlike in Hub and Map.
        Persistent();
        Rig(new Vector3(0f, 1.5f, 0f), Quaternion.identity);
        // The launcher's objects sit 4 units in front of the player at eye height, 1.5.
        GameObject go = Obj("Launcher", null, 0f, 1.5f, 4f);
        Add<Launcher>(go, l =>
        {
            l.CompanyLogoObject = Obj("Company Logo", go.transform);
            l.GameLogoObject = Obj("Game Logo", go.transform);
            l.DemoObject = Obj("Demo", go.transform);
            // These lookups need the rig made two lines above.
            l.LeftCamera = Eye("LeftEye");
            l.RightCamera = Eye("RightEye");
        });
    }

    static void Hub()
    {
        // A hook carried over from the launcher is reused; only a hub loaded on its own makes a
        // new one.
        if (GameHook.Instance == null) Persistent();
        Rig(new Vector3(0f, 1.5f, 0f), Quaternion.identity);
        // The hub controller starts before the hub UI: it must see an unseen game-won panel to turn to the menu that shows it.
        HubController controller = Obj("HubController").AddComponent<HubController>();
        Transform planet = Obj("Planet").transform;
        GameObject clouds = Obj("Clouds", planet);
        // The clouds are built under the planet but have UnparentOnAwake, so they are meant to
        // leave the planet rather than turn with it.
        clouds.AddComponent<UnparentOnAwake>();
        Obj("Cloud", clouds.transform);
        Add<HubCloudMover>(clouds, c => { c.HeightMin = 20f; c.HeightMax = 30f; });
        // The moon is 12 up and 20 ahead of the planet's centre and turns about the up axis.
        // targetTransform is kept empty, so Add makes no child for it.
        Add<RotateObject>(Obj("Moon", planet, 0f, 12f, 20f), r => { r.Axis = Vector3.up; r.Rate = 10f; }, "targetTransform");

        // The main menu faces the player at the planet's rest rotation; it holds the info panels.
        Transform menuView = Obj("MainMenuView", planet).transform;
        // The hub UI hangs on the planet, 6 ahead at eye height, so it moves with the planet.
        GameObject uiGo = Obj("UIHub", planet, 0f, 1.5f, 6f);
        GameObject main = Obj("MainPanel", uiGo.transform);
        // Each entry is "Label:Command"; the label is also the button's object name, which the
        // Help and More Games lookups below rely on.
        string[] menu = { "Play:GoToMaps", "Towers:HubShowTowerInfo", "Vehicles:HubShowVehicleInfo", "Abilities:HubShowAbilityInfo",
            "Controls:HubShowControlInfo", "About:HubShowAboutInfo", "Help:HubShowHelpPanel", "More Games:HubShowMoreGamesPanel" };
        // Four buttons per row, 2.3 apart from x = -3.5: columns at -3.5, -1.2, 1.1 and 3.4. The
        // first four sit at y = 1 and the rest at -0.5, so "Controls" (i = 4) lands at (-3.5,
        // -0.5).
        for (int i = 0; i < menu.Length; i++)
            Button(main.transform, menu[i].Split(':')[0], -3.5f + i % 4 * 2.3f, i < 4 ? 1f : -0.5f, 0f, null, menu[i].Split(':')[1]);
        UIWorldButton quit = Button(main.transform, "Quit", 0f, -2f, 0f, null, "HubQuitGame");
        // Quit needs a second selection; its confirm prompt starts hidden under the button, 0.6
        // below it.
        quit.ConfirmToActivate = true;
        quit.ConfirmObject = Hidden("Confirm", quit.transform, 0f, -0.6f, 0f);
        quit.ConfirmLabel = Text("Confirm Label", quit.ConfirmObject.transform, "Select again to quit");

        // Each info panel starts hidden, with a title above and a Back button below that returns
        // to the main menu. DemoRoot and FullVersionRoot are kept empty, so Add makes no children
        // for them.
        T Panel<T>(string name, string title, Action<T> set = null) where T : UIHubInfo
        {
            GameObject p = Hidden(name, uiGo.transform);
            Text("Title", p.transform, title, 0f, 2.5f, 0f);
            Button(p.transform, "Back", 0f, -2.5f, 0f, null, "HubShowMainMenu");
            return Add<T>(p, set, "DemoRoot,FullVersionRoot");
        }
        UIHub hub = Add<UIHub>(uiGo, h =>
        {
            h.MainPanelObject = main;
            // Only the tower and vehicle panels take an info prefab and the spacing between its
            // copies.
            h.HubTowerUI = Panel<UIHubTowerInfo>("Towers Panel", "Towers", p => { p.TowerInfoPrefab = Res("Prefabs/UI/Tower Info"); p.InfoSpacing = new Vector2(3f, 1.2f); });
            h.HubVehicleUI = Panel<UIHubVehicleInfo>("Vehicles Panel", "Vehicles", p => { p.VehicleInfoPrefab = Res("Prefabs/UI/Vehicle Info"); p.InfoSpacing = new Vector2(3f, 1f); });
            h.HubAbilityUI = Panel<UIHubAbilityInfo>("Abilities Panel", "Abilities");
            h.HubAboutUI = Panel<UIHubAboutInfo>("About Panel", "About");
            h.HubControlUI = Panel<UIHubControlInfo>("Controls Panel", "Controls");
            h.HubWonGameUI = Panel<UIHubWonGameInfo>("Won Game Panel", "The city is safe");
            h.HubHelpPanel = Panel<UIHubInfo>("Help Panel", "Help");
            h.HubMoreGamesPanel = Panel<UIHubInfo>("More Games Panel", "More games");
            // The lookup uses the menu labels "Help" and "More Games"; if a label changes, Find
            // returns null and this line throws.
            h.HelpButtonObject = main.transform.Find("Help").gameObject;
            h.MoreGamesButtonObject = main.transform.Find("More Games").gameObject;
        });
        // The panel text is added after Add<UIHub> returns, because the panels only exist once its
        // setter has run.
        Text("Text", hub.HubAbilityUI.transform, "Hacker drones: look at a vehicle and press A.\nVR power: fill the energy meter, then press X.", 0f, 1f, 0f);
        Text("Text", hub.HubAboutUI.transform, "A tower defence game for the headset.", 0f, 1f, 0f);
        Text("Text", hub.HubHelpPanel.transform, "Look at things to select them; press A to use them; press back to return.", 0f, 1f, 0f);
        Transform controls = hub.HubControlUI.transform;
        // Three help entries: the gamepad one needs a gamepad and starts visible, while the
        // headset and key ones start hidden.
        Add<UIInputHelpCycler>(controls.gameObject, c => c.HelpInfos = new[]
        {
            new CInputHelpInfo { HelpObject = Text("Gamepad Controls", controls, "Gamepad: A select, B back, bumpers change map").gameObject, RequiresGamepad = true },
            new CInputHelpInfo { HelpObject = Hidden("Headset Controls", controls) },
            new CInputHelpInfo { HelpObject = Hidden("Key Controls", controls) },
        });
        // These finds use the names given in the list just above; the text children inherit their
        // parents' hidden state.
        Text("Text", controls.Find("Headset Controls"), "Headset: look to aim, tap the touchpad to select");
        Text("Text", controls.Find("Key Controls"), "Keys: arrows change map, Escape goes back");
        Transform won = hub.HubWonGameUI.transform;
        // The Thanks object starts hidden and is the only object the won panel lists to show after
        // its text.
        hub.HubWonGameUI.ObjectsToShowAfterText = new[] { Hidden("Thanks", won, 0f, -1f, 0f) };
        Text("Credits", hub.HubWonGameUI.ObjectsToShowAfterText[0].transform, "Thanks for playing!");
        TextMeshPro story = Text("Story", won, "Every road is safe again.\nThe city thanks you, commander.", 0f, 1f, 0f);
        // The story types out at the rates given and reports completion to the won panel's own
        // object.
        Add<TeletypeTMPro>(story.gameObject, t => { t.CompletionNotifyTarget = won.gameObject; t.CharactersPerSecond = 40f; t.NewLineDelay = 0.5f; });

        // One pedestal per map around the planet; the planet turns the chosen one to the front.
        GameObject[] mapSelectables = new GameObject[7];
        for (int i = 0; i < mapSelectables.Length; i++)
        {
            // Pedestals are 40 degrees apart around the planet, starting at 40: Map1 at 40 and
            // Map2 at 80.
            float yaw = 40f * (i + 1);
            if (i >= Maps.Length)
            {
                mapSelectables[i] = Obj("Map" + (i + 1) + " Selectables", planet);
                continue;
            }
            Transform view = Obj("Map" + (i + 1) + " View", planet).transform;
            view.localRotation = Quaternion.Euler(0f, yaw, 0f);
            GameObject ped = Obj("Pedestal " + Maps[i], planet);
            // (0, 1.5, 6) is turned by the yaw; at 40 degrees the pedestal sits at about x = 3.86,
            // z = 4.60, 6 from the planet's axis and facing outward.
            ped.transform.localPosition = Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 1.5f, 6f);
            ped.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            mapSelectables[i] = Obj(Maps[i] + " Selectables", ped.transform);
            // The slot index read by the closures below.
            int id = i;
            Add<HubMapSelect>(ped, m =>
            {
                m.ID = id;
                m.TargetMapProtoName = Maps[id];
                m.UIRootObject = Obj("UIRoot", ped.transform);
                // The map UI turns toward the rig's "Camera Center", which must already exist in
                // this scene.
                Add<LookAtTransform>(m.UIRootObject, l => l.TargetTransform = GameObject.Find("Camera Center").transform);
                m.MapDisplayNameComponent = Text("Map Name", m.UIRootObject.transform, "", 0f, 1.5f, 0f);
                m.MainSelectable = Sel<Selectable>(mapSelectables[id].transform, "Launch", 1f, "LaunchMap=Launch");
                m.MainSelectable.ShowGamepadHelp = true;
                // Gaze buttons beside the launch one, towards the maps on either side, hand their commands on to the pedestal's handler.
                foreach (var (name, x, command) in new[] { ("Previous Map", -2.5f, "SelectPreviousMap"), ("Next Map", 2.5f, "SelectNextMap") })
                {
                    // The first map gets no Previous arrow and the last no Next arrow; with two
                    // maps, Map1 has only Next and Map2 only Previous.
                    if (x < 0f ? id == 0 : id == Maps.Length - 1) continue;
                    Selectable arrow = Sel<Selectable>(mapSelectables[id].transform, name, 0.5f, command);
                    arrow.transform.localPosition = new Vector3(x, 0f, 0f);
                    Text("Label", arrow.transform, name);
                    // The lambda reads the launch selectable's handler each time the arrow fires,
                    // so it reaches whatever handler is set on it by then, not the one present
                    // now.
                    arrow.SelectableActivatedHandler += (sel, c) => m.MainSelectable.SelectableActivatedHandler(sel, c);
                }
                m.MedalObject = Obj("Medal", ped.transform, 0f, 1f, 0f);
                m.MedalRenderer = m.MedalObject.AddComponent<MeshRenderer>();
                m.GlobeObject = Obj("Globe", ped.transform);
                m.PadlockObject = Obj("Padlock", m.GlobeObject.transform);
                m.ViewTransform = view;
                // The endless controls sit 1.5 right of and 1 below the launch sphere, and belong
                // to the slot's selectables object.
                m.EndlessRootObject = Obj("Endless", mapSelectables[id].transform, 1.5f, -1f, 0f);
                m.EndlessEnabledVisualObject = Text("Endless On", m.EndlessRootObject.transform, "Endless mode").gameObject;
                m.EndlessButtonSelectable = Sel<Selectable>(m.EndlessRootObject.transform, "Endless Button", 0.5f, "ToggleEndless=Endless");
                Add<UIEndlessScoreDisplay>(Obj("Best Score", m.EndlessRootObject.transform, 0f, -0.6f, 0f), s =>
                {
                    s.TargetMapProtoName = Maps[id];
                    s.VisualRoot = Obj("Visual", s.transform);
                    Text("Label", s.VisualRoot.transform, "Best endless score");
                    s.ScoreText = Text("Score", s.VisualRoot.transform, "", 0f, -0.4f, 0f);
                });
                m.MapPreviewAnchor = Obj("Preview Anchor", ped.transform, 0f, -1f, 0f).transform;
                m.MapPreviewPrefab = Res("Prefabs/UI/" + Maps[id] + " Preview");
                m.LeftAnchor = Eye("LeftEye");
                m.RightAnchor = Eye("RightEye");
            }, "PreviewBaseRenderer");
            // "UIRoot" is made inside the HubMapSelect setter, so this line must come after it.
            Add<UIMedalDisplay>(Obj("Medal Display", ped.transform.Find("UIRoot"), 0f, 2f, 0f), d =>
            {
                d.TargetMapProtoName = Maps[id];
                d.VisualRoot = Obj("Visual", d.transform);
                d.MedalRenderer = Obj("Medal", d.VisualRoot.transform).AddComponent<MeshRenderer>();
                d.GoldMedalObjects = new[] { Text("Gold", d.VisualRoot.transform, "Gold medal").gameObject };
                d.SilverMedalObjects = new[] { Text("Silver", d.VisualRoot.transform, "Silver medal").gameObject };
                d.BronzeMedalObjects = new[] { Text("Bronze", d.VisualRoot.transform, "Bronze medal").gameObject };
            });
        }

        // Set last, because the fields point at the pedestal slots, the platform menu and the help
        // panel, all made above.
        Action<HubController> set = h =>
        {
            h.PlanetTransform = planet;
            h.MainMenuViewTransform = menuView;
            h.map1Selectable = mapSelectables[0]; h.map2Selectable = mapSelectables[1]; h.map3Selectable = mapSelectables[2];
            h.map4Selectable = mapSelectables[3]; h.map5Selectable = mapSelectables[4]; h.map6Selectable = mapSelectables[5];
            h.map7Selectable = mapSelectables[6];
            h.platformMenu = GameObject.Find("PlatformMenu").GetComponent<OVRPlatformMenu>();
            h.hubUIPanelHelp = hub.HubHelpPanel.gameObject;
            h.MapEnterSuccessSound = "UI map enter";
            h.MapEnterLockedSound = "UI map locked";
        };
        set(controller);
    }

    /// <summary>A map's scene, named as its proto; the maps share one layout.</summary>
    static void Map()
    {
        // Same rule as in Hub: the hook is made only when no earlier scene left one.
        if (GameHook.Instance == null) Persistent();
        // The head starts 7 up and 9 behind the road's line, pitched 30 degrees down toward the
        // board.
        Transform head = Rig(new Vector3(0f, 7f, -9f), Quaternion.Euler(30f, 0f, 0f));

        // The road runs left to right; land vehicles drive it, aerial ones fly above and behind it.
        foreach (eEntityMoveType type in new[] { eEntityMoveType.Land, eEntityMoveType.Air })
        {
            // Land paths run along z = 5 at ground level, the road's centre line; air paths run 4
            // up and 2 further back, at z = 7.
            float y = type == eEntityMoveType.Air ? 4f : 0f, z = type == eEntityMoveType.Air ? 7f : 5f;
            GameObject sp = Obj(type + " Spawner", null, -16f, y, z);
            // A yaw of 90 degrees faces +x, from the spawner at x = -16 toward the goal at x = 16.
            sp.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            // Land spawners announce a wave with a label, the air spawner with its helipad lights; goals warn with a light.
            if (type == eEntityMoveType.Land)
                Add<WaypointIncomingIndicator>(Obj("Incoming", sp.transform, 0f, 1.5f, 0f), w =>
                {
                    w.VisualRoot = Obj("Visual", w.transform);
                    w.IncomingLabel = Text("Label", w.VisualRoot.transform, "Incoming!");
                    w.OffColor = Color.gray;
                    w.OnColor = Color.red;
                });
            else
                Add<WaypointHelipad>(Obj("Helipad", sp.transform), h => { h.OffColor = Color.gray; h.OnColor = Color.white; });
            Add<CreepSpawner>(sp, s => s.EntityMoveType = type);
            GameObject goal = Obj(type + " Goal", null, 16f, y, z);
            Add<WaypointWarningLight>(Obj("Warning", goal.transform, 0f, 1f, 0f), w =>
            {
                w.OffColor = w.GlowOffColor = Color.gray;
                w.OnColor = w.GlowOnColor = Color.red;
            });
            Add<CreepGoal>(goal, g => g.EntityMoveType = type);
        }

        // The road's pieces are drawn as one combined mesh.
        for (int i = 0; i < 4; i++)
        {
            // Pieces at x = -12, -4, 4 and 12; each mesh is 8 wide, so together they cover -16 to
            // 16, spawner to goal.
            GameObject piece = Obj("Road" + (i + 1), null, -12f + 8f * i, 0f, 5f);
            piece.AddComponent<MeshFilter>().sharedMesh = RoadMesh;
            piece.AddComponent<MeshRenderer>().sharedMaterial = RoadMaterial;
            piece.AddComponent<RuntimeMeshCombiner>();
        }

        // Tower sockets along the road; the middle one starts frozen.
        for (int i = 0; i < 5; i++)
        {
            GameObject s = Obj("Socket" + (i + 1), null, -10f + 5f * i, 0f, 2f);
            GameObject ice = Obj("Ice", s.transform);
            TowerSocket socket = Add<TowerSocket>(s, t =>
            {
                // The setter runs inside Add, so it reads the current i; only i = 2, the socket at
                // x = 0, starts frozen.
                t.Frozen = i == 2;
                t.IceObject = ice;
                t.IceExplodePrefab = Res("Prefabs/FX/FX ice explode");
                t.SellFXPrefab = Res("Prefabs/FX/FX sell");
                t.UpgradeFXPrefab = Res("Prefabs/FX/FX upgrade");
            });
            // The ice's visibility follows the socket's Frozen value once Add has run.
            ice.SetActive(socket.Frozen);
            // One gaze target carries all three socket commands, shown as Build, Sell and Upgrade.
            SelectableSocket sel = Sel<SelectableSocket>(s.transform, "Selectable", 0.8f, "PlaceTower=Build", "SellTower=Sell", "UpgradeTower=Upgrade");
            sel.ActivateOnDown = true;
            sel.ShowGamepadHelp = true;
            sel.ReticlePrefab = Res("Prefabs/UI/Placement Reticle");
            sel.BreakIceReticlePrefab = Res("Prefabs/UI/Break Ice Reticle");
            sel.SellUpgradeReticlePrefab = Res("Prefabs/UI/Sell Upgrade Reticle");
            sel.IceEchoGameObjects = new[] { ice.AddComponent<EchoGameObject>() };
        }

        // The HUD in front of the board: tower picker, displays, world buttons.
        GameObject hudGo = Obj("HUD", null, 0f, 4f, -2f);
        Transform hud = hudGo.transform;
        GameObject displays = Obj("Displays", hud, 0f, 1.5f, 2f);
        Transform d = displays.transform;
        // Displays run left to right along x: credits at -6, health -3, waves 0, time 3, energy 6
        // and FPS 8.
        Add<UICurrencyDisplay>(Obj("Credits", d, -6f, 0f, 0f), c => c.CurrencyType = eCurrencyType.Credits);
        TextMeshPro health = Text("Health", d, "", -3f, 0f, 0f);
        // The same text object goes to UIHUDController as PlayerHealthText.
        Add<UIHealthDisplay>(health.gameObject, h => h.Text = health);
        Add<UIWaveDisplay>(Obj("Waves", d, 0f, 0f, 0f), w =>
        {
            GameObject tip = Hidden("Vehicle Tooltip", w.transform, 0f, 1.5f, 0f);
            w.VehicleTooltip = Add<UIProtoVehicleDetails>(tip);
            w.Visual = Obj("Visual", w.transform);
            w.NextWaveDisplayObject = Obj("Next Wave", w.Visual.transform);
            w.NextWaveLabel = Text("Next Wave Label", w.NextWaveDisplayObject.transform);
            w.WaveIconContainer = Obj("Wave Icons", w.NextWaveDisplayObject.transform).transform;
            // One hidden icon per vehicle proto, matched to the proto by name.
            w.WaveIconInfos = Vehicles.Select(v => new WaveIconInfo { ProtoName = v, NextWaveIconObject = Hidden("Icon " + v, w.WaveIconContainer) }).ToArray();
            w.CurrentWaveTextIndicator = Text("Current Wave", w.Visual.transform, "", -0.5f, -0.5f, 0f);
            w.MaxWavesTextIndicator = Text("Max Waves", w.Visual.transform, "", 0.5f, -0.5f, 0f);
            w.ActiveMapStates = new eMapState[0];
            Sel<Selectable>(w.transform, "Selectable", 0.6f, "ShowTooltip=Details");
        }, "SelectedVisual,ConfirmLabel,ConfirmObject,MainTextLabel");
        Add<UITimeDisplay>(Obj("Time", d, 3f, 0f, 0f));
        // Shared with UIHUDController as VRPowerHelpText.
        TextMeshPro power = Text("VR Power", d, "", 6f, 0.6f, 0f);
        Add<UIEnergyDisplay>(Obj("Energy", d, 6f, 0f, 0f), e =>
        {
            e.PowerNameText = power;
            e.ActivationHelp = Text("Activation Help", e.transform, "Energy full: press X for the power", 0f, -0.5f, 0f).gameObject;
            e.UsageHelpText = Text("Usage Help", e.transform, "Look at a vehicle and press A to fire", 0f, -1f, 0f).gameObject;
            e.TextColorActive = Color.white;
            e.TextColorInactive = Color.gray;
        });
        Add<DebugFPS>(Obj("FPS", d, 8f, 1f, 0f));
        Add<UIInputHelpCycler>(Obj("Input Help", d, 0f, -4.5f, 0f), c => c.HelpInfos = new[]
        {
            new CInputHelpInfo { HelpObject = Text("Gamepad Help", c.transform, "Bumpers: change tower").gameObject, RequiresGamepad = true },
            new CInputHelpInfo { HelpObject = Hidden("Gaze Help", c.transform) },
            new CInputHelpInfo { HelpObject = Hidden("Drone Help", c.transform) },
        });
        // Paths relative to the displays object, through the help cycler made just above.
        Text("Text", d.Find("Input Help/Gaze Help"), "Look at a socket and press A to build");
        Text("Text", d.Find("Input Help/Drone Help"), "Look at a vehicle and press A to send a drone");
        GameObject exit = Obj("Exit Helper", hud, 0f, 2f, 0f);
        Add<UIGearVRExitMapHelper>(exit, x => x.VisualRoot = Text("Exit Prompt", x.transform, "Press back again to leave the map", 0f, 0f, 2f).gameObject);
        // The prompt follows the head.
        Add<SetParentToGalvorioCameraCenterOnStart>(exit, f => { f.hvrCameraGameObject = head.parent; f.targetChild = exit.transform; });
        Add<MapStateShowHideHelper>(Obj("Pause Banner", hud, 0f, 3f, 0f), m =>
        {
            m.ActiveMapStates = new[] { eMapState.Paused };
            m.ShowHideObjects = new[] { Text("Paused", m.transform, "PAUSED").gameObject };
        });

        // Start shows only before the map starts and is also listed among the intro hide objects.
        GameObject start = Button(hud, "Start", 0f, 0f, 0f, new[] { eMapState.NotStarted }, "StartMap").gameObject;
        // Pause and Resume share a position and have disjoint states, so only one of them is
        // active at a time.
        Button(hud, "Pause", -2.5f, 0f, 0f, new[] { eMapState.Running }, "Pause");
        Button(hud, "Resume", -2.5f, 0f, 0f, new[] { eMapState.Paused }, "Resume");
        Button(hud, "Fast Forward", 2.5f, 0f, 0f, new[] { eMapState.Running }, "FastForward");
        Button(hud, "Quit", -5f, 0f, 0f, Ended, "QuitMap");
        Button(hud, "Replay", 5f, 0f, 0f, Ended, "Replay");
        // Next Map and Continue start deactivated; UIHUDController receives both objects.
        GameObject next = Button(hud, "Next Map", 0f, -1f, 0f, new[] { eMapState.Won }, "NextMap").gameObject;
        next.SetActive(false);
        GameObject cont = Button(hud, "Continue", 0f, 1f, 0f, null, "StartMap").gameObject;
        cont.SetActive(false);
        Add<UIHUDController>(hudGo, h =>
        {
            h.TowerButtonPrefab = Res("Prefabs/UI/Tower Select Button");
            // The picker sits below the gaze lines to the sockets, so each socket can be looked at past it.
            h.TowerButtonCenterAnchor = Obj("Tower Buttons", hud, 0f, -3f, 0f).transform;
            h.TowerButtonSpacing = 2.5f;
            h.VRPowerHelpText = power;
            h.MapNameText = Text("Map Name", d, "", 0f, 1f, 0f);
            h.PlayerHealthText = health;
            // Both the displays and the Start button are listed among the intro hide objects.
            h.MapIntroHideObjects = new[] { displays, start };
            h.MapEndHideObjects = new[] { h.TowerButtonCenterAnchor.gameObject };
            h.IntroContinueButton = cont;
            h.nextMapButton = next;
            h.EndMapSequenceDelay = 1f;
        });
    }

    // ---- prefabs

    static void Prefabs()
    {
        Prefab("Prefabs/Player/Player", go => go.AddComponent<EntityLink>());
        Prefab("Prefabs/UI/World Cursor", go => Obj("Energy Full", go.transform).AddComponent<ParticleSystem>());
        Prefab("Prefabs/UI/Gamepad Help", go =>
        {
            // One help entry per controller value, stacked downward 0.03 per step of the enum's
            // integer value.
            foreach (eXboxControl k in Enum.GetValues(typeof(eXboxControl)))
                Add<UIControlHelp>(Obj("Help " + k, go.transform, 0f, -0.03f * (int)k, 0f), h => h.Control = k);
            go.AddComponent<UIGamepadHelp>();
        });
        Prefab("Prefabs/UI/Ingame Medal Award", go =>
        {
            // The award appears 6 above the world origin, over the board.
            go.transform.position = new Vector3(0f, 6f, 0f);
            Add<UIIngameMedalAward>(go, m =>
            {
                m.StandardObject = Obj("Medal", go.transform);
                Obj("Medal Mesh", m.StandardObject.transform).AddComponent<MeshRenderer>();
                m.GoldMedalObjects = new[] { Text("Gold", m.StandardObject.transform, "Gold medal").gameObject };
                m.SilverMedalObjects = new[] { Text("Silver", m.StandardObject.transform, "Silver medal").gameObject };
                m.BronzeMedalObjects = new[] { Text("Bronze", m.StandardObject.transform, "Bronze medal").gameObject };
                m.NewMedalAwardedObjects = new[] { Text("New Medal", go.transform, "New medal!", 0f, -0.5f, 0f).gameObject };
            });
        });
        Prefab("Prefabs/FX/FX completed endless map", go =>
        {
            go.transform.position = new Vector3(0f, 6f, 0f);
            Add<UICompletedEndlessMap>(go, c => c.NewRecordLabel = Text("New Record", go.transform, "New record!", 0f, -1f, 0f).gameObject);
        });
        // foreach gives each iteration its own f, so every builder sees its own flyout name
        // whenever it runs.
        foreach (string f in new[] { "Flyout Currency", "Flyout Close Call", "Flyout Reached Goal" })
            Prefab("Prefabs/UI/" + f, go =>
            {
                // Only the goal flyout gets a fixed label, and its AmountTextLabel is kept empty.
                if (f == "Flyout Reached Goal") Text("Label", go.transform, "Goal reached!");
                Add<UIFlyout>(go, x => { x.GainColor = new Color(0f, 1f, 0f, 1f); x.LossColor = Color.red; }, f == "Flyout Reached Goal" ? "AmountTextLabel" : "");
                // Each flyout rises 1 unit from where it starts over one second, then sends
                // OnTweenCompleted to its own object.
                go.AddComponent<HOTweenComponent>().tweenDatas.Add(new HOTweenComponent.TweenData
                {
                    target = go.transform, propName = "localPosition", endValue = new Vector4(0f, 1f, 0f, 0f), isRelative = true,
                    duration = 1f, onCompleteTarget = go, onCompleteMessage = "OnTweenCompleted"
                });
            });
        foreach (string f in OneShotFX)
            Prefab("Prefabs/FX/" + f, go => Add<SelfDestruct>(go, s => s.UsePool = true));
        Prefab("Prefabs/FX/FX hacking beam", go => go.AddComponent<BeamFX>());
        Prefab("Prefabs/UI/Health Bar", go =>
        {
            Add<UIEntityHealthBar>(go, b =>
            {
                b.VisualRoot = Obj("Bar", go.transform, 0f, 1f, 0f);
                b.ScaleRoot = Obj("Fill", b.VisualRoot.transform).transform;
                b.HealthBarObjectNormal = Obj("Normal", b.ScaleRoot);
                b.HealthBarObjectArmored = Obj("Armored", b.ScaleRoot);
            });
            go.AddComponent<FacePrimaryCamera>();
        });
        Prefab("Prefabs/UI/Hack Reticle", go => go.SetActive(false));
        Prefab("Prefabs/UI/Unit Reticle", go => go.SetActive(false));
        Prefab("Prefabs/UI/Placement Reticle", go =>
        {
            go.SetActive(false);
            Add<TowerPlacementVisual>(go, p =>
            {
                // One hologram object per tower type value, named "Holo " plus the type.
                p.PlacementLinks = Enum.GetValues(typeof(eTowerType)).Cast<eTowerType>()
                    .Select(t => new CPlacementLink { TowerType = t, HoloObject = Obj("Holo " + t, go.transform) }).ToArray();
                foreach (CPlacementLink l in p.PlacementLinks) l.HoloObject.AddComponent<MeshRenderer>();
                // The reticle grows with its distance to the head, so its panel is laid out a tenth as large, just above the socket.
                p.TowerInfoObject = Obj("Tower Info", go.transform, 0f, 0.12f, 0f);
                p.TowerInfoObject.transform.localScale = Vector3.one * 0.1f;
                p.TowerNameText = Text("Tower Name", p.TowerInfoObject.transform);
                p.TowerCostText = Text("Tower Cost", p.TowerInfoObject.transform, "", 0f, -0.4f, 0f);
                p.GamepadHelpObject = Text("Build Help", p.TowerInfoObject.transform, "A: build", 0f, -0.8f, 0f).gameObject;
            });
        });
        Prefab("Prefabs/UI/Break Ice Reticle", go =>
        {
            go.SetActive(false);
            Add<UIBreakIceReticle>(go, r =>
            {
                r.RootVisualObject = Obj("Visual", go.transform, 0f, 1.5f, 0f);
                Text("Label", r.RootVisualObject.transform, "Frozen: A to unlock");
                r.BreakCostLabel = Text("Cost", r.RootVisualObject.transform, "", 0f, -0.4f, 0f);
            });
        });
        Prefab("Prefabs/UI/Sell Upgrade Reticle", go =>
        {
            go.SetActive(false);
            Add<UISellUpgradeReticle>(go, r =>
            {
                // Sell options sit to the left (x = -1), with their confirmation below them;
                // upgrade sits to the right (x = 1).
                r.BaseVisualObject = Text("Base", go.transform, "A: details", 0f, 2f, 0f).gameObject;
                r.TowerInfoObject = Obj("Tower Info", go.transform, 0f, 3f, 0f);
                r.TowerNameText = Text("Tower Name", r.TowerInfoObject.transform);
                r.SellTowerObject = Text("Sell", go.transform, "B: sell for", -1f, 2f, 0f).gameObject;
                r.SellCostLabel = Text("Sell Value", r.SellTowerObject.transform, "", 0f, -0.4f, 0f);
                r.ConfirmSellTowerObject = Text("Confirm Sell", go.transform, "B again: confirm sell", -1f, 1.4f, 0f).gameObject;
                r.UpgradeTowerObject = Text("Upgrade", go.transform, "A: upgrade for", 1f, 2f, 0f).gameObject;
                r.UpgradeCostLabel = Text("Upgrade Cost", r.UpgradeTowerObject.transform, "", 0f, -0.4f, 0f);
            });
        });
        Prefab("Prefabs/UI/Tower Select Button", go =>
        {
            Sel<Selectable>(go.transform, "Selectable", 0.8f, "Select=Select");
            GameObject tip = Hidden("Tooltip", go.transform, 0f, 2f, 0f);
            // The tooltip's details are made first so the button's setter can take them.
            UIProtoTowerDetails details = Add<UIProtoTowerDetails>(tip);
            Add<UITowerSelectButton>(go, b =>
            {
                b.Visual = Obj("Visual", go.transform);
                b.TowerName = Text("Tower Name", b.Visual.transform);
                b.TowerCost = Text("Tower Cost", b.Visual.transform, "", 0f, -0.4f, 0f);
                b.TowerTooltip = details;
                b.ActiveMapStates = InPlay;
                b.HoveredObject = Obj("Hovered", go.transform);
                b.HoveredLabel = Text("Hover Label", b.HoveredObject.transform, "", 0f, 0.5f, 0f);
            }, "ConfirmLabel,ConfirmObject,MainTextLabel");
        });
        foreach (string t in Towers)
            Prefab("Prefabs/UI/Tower Visual " + t.Replace("Tower", ""), go =>
            {
                go.AddComponent<MeshFilter>();
                Add<UITowerVisual>(go, v =>
                {
                    // Four empty meshes named after the tower, one per visual state.
                    v.TowerVisualDefault = new Mesh { name = t + " default" };
                    v.TowerVisualHovered = new Mesh { name = t + " hovered" };
                    v.TowerVisualSelected = new Mesh { name = t + " selected" };
                    v.TowerVisualSelectedHovered = new Mesh { name = t + " selected hovered" };
                });
            });
        Prefab("Prefabs/UI/Tower Info", go => Add<UIProtoTowerDetails>(go));
        Prefab("Prefabs/UI/Vehicle Info", go => Add<UIProtoVehicleDetails>(go));
        foreach (string map in Maps)
            foreach (bool endless in new[] { false, true })
                Prefab("Prefabs/UI/" + map + (endless ? " Endless" : "") + " Intro", go =>
                {
                    go.transform.position = new Vector3(0f, 5f, 3f);
                    Add<UIMapIntro>(go, i => i.VALNODEXLogoObject = Hidden("Logo", go.transform, 0f, 1f, 0f));
                    TextMeshPro t = Text("Intro Text", go.transform, endless
                        ? "Endless mode.\nThe waves never stop, and each round they come back tougher.\nHold out as long as you can."
                        : "Vehicles are heading for the city.\nBuild towers in the sockets by the road to stop them.\nDon't let them reach the end.");
                    // The teletype reports completion to the intro's root object.
                    Add<TeletypeTMPro>(t.gameObject, x => { x.CompletionNotifyTarget = go; x.CharactersPerSecond = 40f; x.NewLineDelay = 0.5f; });
                    Add<HOTweenTMPro>(t.gameObject, x => { x.FaceColor = Color.white; x.OutlineColor = Color.black; });
                });
        Prefab("Prefabs/UI/VR Power Bombard HUD", go =>
        {
            Add<UIVRPowerBombardHUD>(go, h =>
            {
                // Three reticles, each 2 in front of the HUD's origin, with a colour updater bound
                // to the "_TintColor" property.
                h.ReticleTransforms = new Transform[3];
                for (int i = 0; i < 3; i++)
                {
                    GameObject r = Obj("Reticle" + (i + 1), go.transform, 0f, 0f, 2f);
                    r.AddComponent<MeshRenderer>();
                    Add<MaterialColorPropertyUpdater>(r, m => m.PropertyName = "_TintColor");
                    h.ReticleTransforms[i] = r.transform;
                }
                h.TimeRemainingText = Text("Time Remaining", go.transform, "", 0f, -0.3f, 2f);
                h.ButtonHelp = Text("Fire Help", go.transform, "A: fire", 0f, -0.6f, 2f).gameObject;
                // The fire prompt starts hidden.
                h.ButtonHelp.SetActive(false);
            });
        });
        Prefab("Prefabs/UI/VR Power Mass Transit HUD", go => Add<UIVRPowerMassTransitHUD>(go, h =>
        {
            h.RotationRoot = Obj("Rotation", go.transform).transform;
            h.GroundReticleRoot = Obj("Ground Reticle", h.RotationRoot).transform;
        }));

        foreach (string t in Towers)
            Prefab("Prefabs/Towers/" + t, go =>
            {
                TowerEntityLink link = go.AddComponent<TowerEntityLink>();
                link.RootVisual = Obj("Visual", go.transform).transform;
                // The turret sits 1.5 above the tower's visual, and its single launch point 0.5
                // above and 0.5 ahead of the turret.
                link.TurretRootTransform = Obj("Turret", link.RootVisual, 0f, 1.5f, 0f).transform;
                link.LaunchPoints = new[] { Obj("Muzzle", link.TurretRootTransform, 0f, 0.5f, 0.5f).transform };
                link.HighlightObject = Hidden("Highlight", go.transform);
                go.AddComponent<AutoEnableLightProbes>();
            });
        foreach (string v in Vehicles)
            Prefab("Prefabs/Vehicles/" + v, go =>
            {
                // The vehicle body is on Ignore Raycast, which default raycasts skip; the gaze
                // sphere made below is put on the Selectable layer by Sel, so gaze hits that
                // sphere rather than the body.
                go.layer = LayerMask.NameToLayer("Ignore Raycast");
                EntityLink link = go.AddComponent<EntityLink>();
                link.RootVisual = Obj("Body", go.transform).transform;
                link.ImpactPoint = Obj("Impact", go.transform, 0f, 0.5f, 0f).transform;
                go.AddComponent<Pathfinding.Seeker>();
                // A kinematic rigid body, so physics doesn't push the vehicle.
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<SphereCollider>().center = new Vector3(0f, 0.5f, 0f);
                SelectableUnit sel = Sel<SelectableUnit>(go.transform, "Selectable", 0.7f, "HackUnit=Hack");
                // The gaze sphere is raised 0.5 to match the body collider's centre, and
                // KeepUpright is added to it.
                sel.transform.localPosition = new Vector3(0f, 0.5f, 0f);
                sel.gameObject.AddComponent<KeepUpright>();
                sel.ReticlePrefab = Res("Prefabs/UI/Unit Reticle");
                sel.HealthBarPrefab = Res("Prefabs/UI/Health Bar");
                sel.HackReticlePrefab = Res("Prefabs/UI/Hack Reticle");
                if (v == "VehicleFast")
                    Add<MotorbikeVisuals>(go, m => { m.RootTransform = link.RootVisual; m.WheelieCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)); });
                go.AddComponent<AutoEnableLightProbes>();
            });
        foreach (string p in Projectiles)
            Prefab("Prefabs/Projectiles/" + p, go =>
            {
                go.layer = LayerMask.NameToLayer("Ignore Raycast");
                go.AddComponent<EntityLink>();
                go.AddComponent<Rigidbody>();
                SphereCollider c = go.AddComponent<SphereCollider>();
                // A trigger sphere of radius 0.3, so projectiles report overlaps rather than
                // collide.
                c.isTrigger = true;
                c.radius = 0.3f;
                go.AddComponent<Projectile>();
                // Every projectile but the missile ends here.
                if (p != "ProjectileMissile") return;
                GameObject trail = Obj("Trail", go.transform);
                trail.AddComponent<TrailRenderer>();
                trail.AddComponent<DetachHelper>();
                go.AddComponent<AutoDetachChildren>();
            });
        Prefab("Prefabs/Drones/DroneHacker", go =>
        {
            go.AddComponent<EntityLink>();
            // The drone's gaze sphere has no activation commands, so its command list is empty.
            Sel<Selectable>(go.transform, "Selectable", 0.5f);
        });
    }
}
