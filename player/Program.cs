// The start of the game: packs the app, loads the launcher scene, runs frames and reads typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using GALBENIX;
using InControl;
using UnityEngine;

/// <summary>
/// Drives the game from typed commands: each command sets simulated input on the keyboard, gamepad
/// or headset controller, runs frames, and prints what the game reads or shows. Within this class,
/// frames run only through Frame, EngineHost.RunFor and the polling loop in Ask.
/// </summary>
static class Program
{
    /// <summary>
    /// Printed for any argument that is not a known option; --help then exits with 0 and anything
    /// else with 2.
    /// </summary>
    const string Usage = @"usage: dotnet run --project player [-- options] < session.txt
options:
  --profile DIR      saved profile folder (default: $PLAYER_PROFILE, else ~/.local/share/player-profile)
  --assets DIR       the StreamingAssets folder to pack (default: game/StreamingAssets of this checkout)
  --seed N           random seed (default 1)
  --frame-time S     fixed frame time in seconds (default 1/60)
commands (one a line; # comments):
  key NAME [down|up]          keyboard key by KeyCode name (no state: tap)
  pad NAME [down|up|VALUE]    gamepad control by InputControlType name; sticks take -1..1; pad attach|detach
  hvr BUTTON [down|up]        headset controller button (Confirm, Back, Trigger, Home, TouchPad, VolumeInc, VolumeDec)
  hvr touch X Y | untouch | swipe up|down|left|right | aim YAW PITCH | aim at NAME [#N] | connect on|off
  look YAW PITCH | look at NAME [#N] | turn DYAW DPITCH   head (gaze) direction in degrees, pitch up
                              positive; NAME is an object name (the Nth active one) or a path
  mouse DX DY                 mouse movement for one frame
  wait SECONDS                run the game for that much game time
  scene [NAME]                the scene as the debug client gets it (getAllGameObjects), as a tree
  hit [NAME]                  what the controller's ray hits (getHandlerHit)
  texts                       the texts the headset shows
  app pause|resume            the app goes to the background and back
  quit";

    static int Main(string[] args)
    {
        // Invariant culture makes float.Parse and ToString use '.' on every machine, so "0.5" in a
        // session file always parses as one half.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The environment variable gives the first value; --profile overrides it, and an empty
        // result falls back to the local application data folder.
        string profile = Environment.GetEnvironmentVariable("PLAYER_PROFILE");
        string assets = null;
        int seed = 1;
        for (int i = 0; i < args.Length; i++)
        {
            // Each option takes the following argument as its value and skips it by advancing i;
            // when an option comes last, value is null, so --profile and --assets fall back to
            // their defaults.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--profile": profile = value; i++; break;
                case "--assets": assets = value; i++; break;
                case "--seed": seed = int.Parse(value); i++; break;
                // Set on the host before any scene loads, so the launcher's first frame already
                // uses it.
                case "--frame-time": EngineHost.FrameTime = float.Parse(value); i++; break;
                // A stray value without an option also lands here and ends the run with 2.
                default: Console.WriteLine(Usage); return args[i] == "--help" ? 0 : 2;
            }
        }
        if (string.IsNullOrEmpty(profile))
            profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "player-profile");
        // Searched upward from the working directory, then from the binary's folder.
        assets = assets ?? FindAssets();
        if (assets == null) { Console.WriteLine("can't find game/StreamingAssets; use --assets DIR"); return 2; }

        // The process id keeps runs that happen at the same time apart; the finally block deletes
        // this folder with its contents whether the session ends normally or by an exception.
        string dir = Path.Combine(Path.GetTempPath(), "player-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        string package = Path.Combine(dir, "app.apk");
        try
        {
            // Order matters: the assets are packed into app.apk first, Setup then takes that
            // package and the absolute profile path, and only after that are the seed set and the
            // launcher scene loaded.
            GameScenes.Pack(assets, package);
            GameScenes.Setup(package, Path.GetFullPath(profile));
            UnityEngine.Random.InitState(seed);
            // Printed after Setup, so it shows the folder the game saves to.
            Console.WriteLine("package " + package + ", profile " + Application.persistentDataPath);
            EngineHost.LoadScene(GameScenes.LauncherScene);
            // One frame runs before the first command is read, so the launcher scene has been
            // through a frame.
            Frame();
            string line;
            // Reading stops at the end of input, at a quit line, or when the game has asked to
            // quit, which is checked before each read.
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and # lines are skipped without an echo.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                if (line == "quit") break;
                // Empty entries are removed so words may be spaced freely; a bad number or a
                // missing word only prints a message, and the loop reads the next line.
                try { Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
                catch (FormatException) { Console.WriteLine("bad arguments: " + line); }
                catch (IndexOutOfRangeException) { Console.WriteLine("missing arguments: " + line); }
            }
            if (EngineHost.QuitRequested) Console.WriteLine("the application quit");
            return 0;
        }
        finally { Directory.Delete(dir, true); }
    }

    /// <summary>
    /// Tries each directory from the start folder up to the root, first from the working directory
    /// and then from the binary's folder, and returns the first game/StreamingAssets found, or
    /// null.
    /// </summary>
    static string FindAssets()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "game", "StreamingAssets");
                if (Directory.Exists(p)) return p;
            }
        return null;
    }

    // ---- frames

    /// <summary>The headset reports the controller's pose to its scene object.</summary>
    static void Pose()
    {
        // Controller 1 is the one whose pose is copied here; a scene without RightController is
        // left unchanged.
        GameObject controller = GameObject.Find("RightController");
        if (controller != null) controller.transform.localRotation = HvrApi.Controllers[1].Rotation;
    }

    /// <summary>One engine frame, the pose first.</summary>
    static void Frame()
    {
        // The pose is written before the engine frame, so an aim set by a command counts in that
        // same frame.
        Pose();
        EngineHost.Frame();
    }

    // ---- commands

    static void Run(string[] a)
    {
        // Commands that change input run their own frames; scene and hit run frames while they
        // wait for a reply; texts runs none.
        switch (a[0])
        {
            case "key": Key(a); break;
            case "pad": Pad(a); break;
            case "hvr": Hvr(a); break;
            case "look": Look(a, false); break;
            case "turn": Look(a, true); break;
            // The axes hold the movement for exactly one frame and are then zeroed, so DX DY is a
            // one-frame delta, not a held speed.
            case "mouse":
                Input.SetAxisRaw("mouse x", float.Parse(a[1]));
                Input.SetAxisRaw("mouse y", float.Parse(a[2]));
                Frame();
                Input.SetAxisRaw("mouse x", 0f);
                Input.SetAxisRaw("mouse y", 0f);
                Gaze();
                break;
            // The pose is set once, and then game time runs for the given seconds.
            case "wait": Pose(); EngineHost.RunFor(float.Parse(a[1])); break;
            // Scene names may contain spaces, so the remaining words are joined back together.
            case "scene": Scene(a.Length > 1 ? string.Join(" ", a.Skip(1)) : null); break;
            // For example, "hit Play Button" sends "getHandlerHit Play Button"; with no name it
            // sends just "getHandlerHit".
            case "hit": Console.WriteLine(Ask(string.Join(" ", new[] { "getHandlerHit" }.Concat(a.Skip(1))))); break;
            case "texts": Texts(); break;
            case "app":
                // "pause" passes true and "resume" passes false; any other word throws
                // FormatException, which Main reports.
                EngineHost.Pause(Parse(a[1], "pause", "resume"));
                Frame();
                break;
            default: Console.WriteLine("unknown command: " + a[0] + " (key, pad, hvr, look, turn, mouse, wait, scene, hit, texts, app, quit)"); break;
        }
    }

    /// <summary>
    /// Case-sensitive; any other word, null included, throws FormatException, which Main prints as
    /// bad arguments.
    /// </summary>
    static bool Parse(string s, string yes, string no)
    {
        if (s == yes) return true;
        if (s == no) return false;
        throw new FormatException();
    }

    /// <summary>Presses, releases or taps (press, a frame, release, a frame).</summary>
    static void Press(string state, Action<bool> set)
    {
        // A tap spends two frames, so the game sees the press and the release in separate frames;
        // an explicit state spends one.
        if (state == null)
        {
            set(true);
            Frame();
            set(false);
        }
        else set(Parse(state, "down", "up"));
        Frame();
    }

    static void Key(string[] a)
    {
        // Key names are matched without regard to case; an unknown name prints every KeyCode name.
        if (!Enum.TryParse(a[1], true, out KeyCode key)) { Console.WriteLine("no such key: " + a[1] + " (" + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + ")"); return; }
        Press(a.Length > 2 ? a[2] : null, down => Input.SetKey(key, down));
    }

    static void Pad(string[] a)
    {
        if (a[1] == "attach" || a[1] == "detach")
        {
            // attach gives one joystick and detach none, and a frame runs so the change is picked
            // up.
            InputManager.NumAttachedJoysticks = a[1] == "attach" ? 1 : 0;
            Frame();
            return;
        }
        if (!Enum.TryParse(a[1], true, out InputControlType control)) { Console.WriteLine("no such control: " + a[1] + " (" + string.Join(", ", Enum.GetNames(typeof(InputControlType))) + ")"); return; }
        InputDevice pad = InputManager.ActiveDevice;
        // A number sets an analog value, for example a stick at -0.5, which stays set after the
        // frame; "down", "up" or no word go through Press as 1 and 0.
        if (a.Length > 2 && float.TryParse(a[2], out float value))
        {
            pad.SetControl(control, value);
            Frame();
        }
        else Press(a.Length > 2 ? a[2] : null, down => pad.SetControl(control, down ? 1f : 0f));
    }

    static void Hvr(string[] a)
    {
        // The same controller Pose copies onto RightController.
        HvrController c = HvrApi.Controllers[1];
        switch (a[1])
        {
            case "touch": c.Touch(new Vector2(float.Parse(a[2]), float.Parse(a[3]))); Frame(); break;
            case "untouch": c.Release(); Frame(); break;
            case "swipe":
                // For example, "swipe up" touches (0,-0.4), runs a frame, then moves to (0,0.4)
                // and releases before the second frame.
                Vector2 dir = a[2] == "up" ? new Vector2(0f, 1f) : a[2] == "down" ? new Vector2(0f, -1f) : a[2] == "left" ? new Vector2(-1f, 0f) : a[2] == "right" ? new Vector2(1f, 0f) : throw new FormatException();
                c.Touch(-0.4f * dir);
                Frame();
                c.Touch(0.4f * dir);
                c.Release();
                Frame();
                break;
            case "aim":
                // Pitch is negated because a positive Euler x turns the view down; "aim 30 10"
                // gives Euler(-10, 30, 0).
                if (a[2] != "at") c.Rotation = Quaternion.Euler(-float.Parse(a[3]), float.Parse(a[2]), 0f);
                else
                {
                    GameObject target = Named(a.Skip(3).ToArray()), hand = GameObject.Find("RightController");
                    if (target == null || hand == null) { Console.WriteLine("no active object named " + string.Join(" ", a.Skip(3))); return; }
                    // The world direction to the target is turned into the parent's local space,
                    // because Pose writes localRotation.
                    c.Rotation = Quaternion.Inverse(hand.transform.parent.rotation) * Quaternion.LookRotation(target.transform.position - hand.transform.position);
                }
                Frame();
                break;
            case "connect": c.Connected = Parse(a[2], "on", "off"); Frame(); break;
            default:
                // "Button" is optional and case is ignored, so "confirm" is looked up as
                // ButtonConfirm.
                string name = a[1].StartsWith("Button", StringComparison.OrdinalIgnoreCase) ? a[1] : "Button" + a[1];
                if (!Enum.TryParse(name, true, out ButtonType button)) { Console.WriteLine("no such button: " + a[1]); return; }
                Action<bool> set = down =>
                {
                    // The trigger also gets its analog value, so both the button state and the
                    // value change together.
                    if (button == ButtonType.ButtonTrigger) c.Trigger = down ? 1f : 0f;
                    c.SetButton(button, down);
                    Frame();
                };
                // Without a state, the press frame is reported before the release; the Report at
                // the end then shows the release frame.
                if (a.Length > 2) set(Parse(a[2], "down", "up"));
                else { set(true); Report(); set(false); }
                break;
        }
        // Runs after every hvr command that got this far and reads the frame just run.
        Report();
    }

    /// <summary>What the game's HVRInputManager reads from the controller in the frame just run.</summary>
    static void Report()
    {
        if (!HVRInputManager.IsInitialized) { Console.WriteLine("HVRInputManager: no controller"); return; }
        // For example, "held,down" on the press frame and "-,up" on the release frame; home never
        // shows an up edge.
        string Edge(bool pressed, bool down, bool up) { return (pressed ? "held" : "-") + (down ? ",down" : "") + (up ? ",up" : ""); }
        // Only one direction is shown, checked in the order up, down, left, right.
        string swipe = HVRInputManager.IsTouchPadSwipeUp ? "up" : HVRInputManager.IsTouchPadSwipeDown ? "down" : HVRInputManager.IsTouchPadSwipeLeft ? "left" : HVRInputManager.IsTouchPadSwipeRight ? "right" : "-";
        Vector3 r = HVRInputManager.ControllerRotation;
        Console.WriteLine("HVRInputManager: connected=" + HVRInputManager.IsConnected
            + " confirm=" + Edge(HVRInputManager.ConfirmPressed, HVRInputManager.ConfirmDown, HVRInputManager.ConfirmUp)
            + " back=" + Edge(HVRInputManager.BackPressed, HVRInputManager.BackDown, HVRInputManager.BackUp)
            + " trigger=" + Edge(HVRInputManager.TriggerPress, HVRInputManager.TriggerDown, HVRInputManager.TriggerUp)
            + " home=" + Edge(HVRInputManager.HomePressed, HVRInputManager.HomeDown, false)
            + " touchpad=" + Edge(HVRInputManager.IsTouchPadTouching, HVRInputManager.IsTouchPadTouchDown, HVRInputManager.IsTouchPadTouchUp)
            + " at " + HVRInputManager.TouchPadPosition + " swipe=" + swipe
            + " rotation=(" + r.x.ToString("F0") + "," + r.y.ToString("F0") + "," + r.z.ToString("F0") + ")");
    }

    /// <summary>Turns the head: absolute yaw/pitch, relative, or towards a named object.</summary>
    static void Look(string[] a, bool relative)
    {
        GameObject head = GameObject.Find("Camera Center");
        if (head == null) { Console.WriteLine("no headset camera in this scene"); return; }
        Transform t = head.transform;
        if (a[1] == "at")
        {
            GameObject target = Named(a.Skip(2).ToArray());
            if (target == null) { Console.WriteLine("no active object named " + string.Join(" ", a.Skip(2))); return; }
            // look at sets the world rotation, while yaw and pitch set the local rotation.
            t.rotation = Quaternion.LookRotation(target.transform.position - t.position);
        }
        else
        {
            // look starts from zero and turn adds to the current angles; roll is always reset to
            // 0, and pitch is negated as in aim.
            Vector3 e = relative ? t.localRotation.eulerAngles : Vector3.zero;
            t.localRotation = Quaternion.Euler(e.x - float.Parse(a[2]), e.y + float.Parse(a[1]), 0f);
        }
        Frame();
        Gaze();
    }

    /// <summary>The object named by the words (a path, or a name with an optional "#N" for the Nth active one).</summary>
    static GameObject Named(string[] words)
    {
        // A trailing "#N" counts only when other words come before it, so "#2" alone is taken as a
        // name.
        bool numbered = words.Length > 1 && words[words.Length - 1].StartsWith("#");
        // N counts from 1: "#2" skips one match.
        int n = numbered ? int.Parse(words[words.Length - 1].Substring(1)) : 1;
        string name = string.Join(" ", numbered ? words.Take(words.Length - 1) : words);
        // A name containing '/' is looked up as a path; otherwise the Nth active object with
        // exactly that name is returned, or null.
        return name.Contains('/') ? GameObject.Find(name)
            : UnityEngine.Object.FindObjectsOfType<Transform>().Where(x => x.name == name).Select(x => x.gameObject).Skip(n - 1).FirstOrDefault();
    }

    static void Gaze()
    {
        GameObject head = GameObject.Find("Camera Center");
        // Without a head, 0 is printed for both angles.
        Vector3 f = head == null ? Vector3.zero : head.transform.localRotation.eulerAngles;
        Console.WriteLine("gaze yaw " + Angle(f.y) + " pitch " + Angle(-f.x));
    }

    /// <summary>
    /// Folds degrees into -180 to 179: 350 becomes (350 + 540) % 360 - 180 = -10.
    /// </summary>
    static string Angle(float a) { return (((a % 360f) + 540f) % 360f - 180f).ToString("F0"); }

    // ---- what the headset shows

    /// <summary>The debug service asks through the Java client; the game answers on its main thread
    /// while frames keep running.</summary>
    static string Ask(string key)
    {
        // Waits of 50 ms alternate with frames, so the game can answer on its main thread; after
        // 101 frames without a reply it gives up.
        Task<string> reply = JavaSide.AidlClient.Request(key);
        for (int frames = 0; !reply.Wait(50); frames++)
        {
            if (frames > 100) return "(no reply)";
            Frame();
        }
        // A null result means the service answered without a registered callback.
        return reply.Result ?? "(no answer: no debug callback is registered)";
    }

    static void Scene(string name)
    {
        string json = Ask("getAllGameObjects");
        // Any reply not starting with '{', such as the fallback messages from Ask, is printed as
        // it is.
        if (!json.StartsWith("{")) { Console.WriteLine(json); return; }
        using (JsonDocument doc = JsonDocument.Parse(json))
        {
            int shown = 0;
            foreach (JsonElement root in doc.RootElement.GetProperty("GameObjects").EnumerateArray())
                shown += Tree(root, 1, name);
            if (name != null && shown == 0) Console.WriteLine("no active object named " + name);
        }
    }

    /// <summary>Prints a node of the reply and its children, one line each; with a name, only the
    /// subtrees of nodes of that name.</summary>
    static int Tree(JsonElement node, int depth, string only)
    {
        string name = node.GetProperty("name").GetString();
        // Once a node matches, null is passed down, so its whole subtree prints; the return value
        // counts the lines printed.
        bool print = only == null || name == only;
        if (print)
        {
            // The text is optional and is quoted when present.
            string text = node.TryGetProperty("text", out JsonElement t) ? " \"" + t.GetString() + "\"" : "";
            Console.WriteLine(new string(' ', 2 * depth) + name + text + " at " + node.GetProperty("position").GetString() + " screen " + node.GetProperty("screenPos").GetString());
        }
        int shown = print ? 1 : 0;
        if (node.TryGetProperty("child", out JsonElement kids) && kids.ValueKind == JsonValueKind.Array)
            foreach (JsonElement k in kids.EnumerateArray())
                shown += Tree(k, depth + 1, print ? null : only);
        return shown;
    }

    /// <summary>Every text the headset displays: active text components in the eye camera's view,
    /// with their visible characters.</summary>
    static void Texts()
    {
        // Without a Left Camera, InView accepts every position.
        GameObject eyeObject = GameObject.Find("Left Camera");
        Camera eye = eyeObject == null ? null : eyeObject.GetComponent<Camera>();
        List<KeyValuePair<Component, string>> texts = new List<KeyValuePair<Component, string>>();
        foreach (TMPro.TextMeshPro t in UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshPro>())
            if (t.enabled && !string.IsNullOrEmpty(t.text))
                texts.Add(new KeyValuePair<Component, string>(t, t.text.Substring(0, Math.Min(t.text.Length, t.maxVisibleCharacters))));
        foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
            texts.Add(new KeyValuePair<Component, string>(t, t.text));
        foreach (UnityEngine.UI.Text t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
            if (t.enabled) texts.Add(new KeyValuePair<Component, string>(t, t.text));
        if (eye != null)
            Console.WriteLine("  (view: field " + eye.fieldOfView + " deg, background " + eye.backgroundColor + ", clip " + HVRPluginCore.nearClipPlane + "-" + HVRPluginCore.farClipPlane
                + (HVRCamCore.skyBoxEnabled ? ", skybox " + HVRCamCore.skyBoxMaterial : ", no skybox") + ")");
        foreach (KeyValuePair<Component, string> t in texts)
            if (!string.IsNullOrEmpty(t.Value) && InView(eye, t.Key.transform.position)) Console.WriteLine("  " + PathOf(t.Key.transform) + ": " + t.Value.Replace("\n", " / "));
    }

    static bool InView(Camera eye, Vector3 position)
    {
        if (eye == null) return true;
        Vector3 p = eye.WorldToScreenPoint(position);
        // z > 0 keeps only points in front of the camera; x and y must fall within its pixel
        // rectangle.
        return p.z > 0f && p.x >= 0f && p.x <= eye.pixelWidth && p.y >= 0f && p.y <= eye.pixelHeight;
    }

    /// <summary>
    /// Recurses up to the root, giving the full path such as "Root/Panel/Label".
    /// </summary>
    static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
}
