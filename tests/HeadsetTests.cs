/*
 * Tests of the headset scripts that drive the engine host frame by frame. Each test builds
 * GameObjects, advances frames with EngineHost.Frame and then checks the result. The checks go
 * through static state, console output, or the debug service reached through the Java client.
 * Client replies are only produced while frames run, so Ask keeps pumping frames until the reply
 * task finishes. The Engine collection keeps these tests from running in parallel with other tests
 * that use the same engine and SDK statics.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GALBENIX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Client = JavaSide.AidlClient;

/// <summary>The headset SDK part (005) and the game's headset scripts, in a running engine scene.</summary>
[Collection("Engine")]
public class HeadsetTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so these resets run before every test and no test
    /// inherits host, SDK or single-pass state from another.
    /// </summary>
    public HeadsetTests()
    {
        EngineHost.Reset();
        HvrApi.Reset();
        HVRRenderMgrCore.mIsSinglePass = false;
    }

    /// <summary>The debug service asks through the Java client while the engine runs frames.</summary>
    static string Ask(string key)
    {
        // The request is answered on the engine side during frames, so blocking on the task alone
        // would never see a reply.
        Task<string> reply = Client.Request(key);
        // Each turn waits 1 ms and then runs one frame. After 5000 turns without a reply the
        // assertion fails rather than looping forever. The result can be null, which the pause
        // tests expect.
        for (int i = 0; !reply.Wait(1); i++)
        {
            Assert.True(i < 5000, "no reply to " + key);
            EngineHost.Frame();
        }
        return reply.Result;
    }

    internal static string Printed(Action action)
    {
        // Console.Out is swapped for the length of the action and restored in finally, so a
        // throwing action cannot leave later tests writing into this buffer.
        TextWriter old = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(old); }
        return output.ToString();
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        // With worldPositionStays false the child keeps its default local transform, so it sits at
        // its parent's origin.
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        return go;
    }

    static JsonElement Node(JsonElement list, string name)
    {
        // Single throws if the name is missing or appears twice, so each lookup also asserts that
        // the node exists exactly once.
        return list.EnumerateArray().Single(e => e.GetProperty("name").GetString() == name);
    }

    [Fact]
    public void Log_calls_reach_android_log_on_the_phone()
    {
        string printed = Printed(() =>
        {
            HVRRenderMgrCore.CreateHVRCamera();
            new GameObject("Dfx", typeof(HVRDfx));
            EngineHost.Frame();
        });
        // The expected line has an Android-log style level and tag prefix, as on the phone.
        Assert.Contains("I/Unity_HVRDfx: initConnection", printed);
    }

    [Fact]
    public void Debug_client_gets_the_active_scene_tree_as_json()
    {
        // The camera rig is created first, because without it there is no object manager and the
        // app quits (see the test below).
        HVRRenderMgrCore.CreateHVRCamera();
        new GameObject("Dfx", typeof(HVRDfx));
        Transform hud = new GameObject("Hud").transform;
        Transform panel = Make("Panel", hud).transform;
        Make("Score", panel, typeof(Text)).GetComponent<Text>().text = "42";
        Make("Hidden", panel).SetActive(false);
        Make("Ice", new GameObject("Socket").transform).SetActive(false);
        // One frame lets the new objects and HVRDfx start before the client asks.
        EngineHost.Frame();

        JsonElement roots = JsonDocument.Parse(Ask("getAllGameObjects")).RootElement.GetProperty("GameObjects");
        JsonElement panelNode = Node(Node(roots, "Hud").GetProperty("child"), "Panel");
        JsonElement children = panelNode.GetProperty("child");
        Assert.Equal("42", Node(children, "Score").GetProperty("text").GetString());
        // Panel has the active Score and the inactive Hidden, so a length of 1 means inactive
        // objects are left out of the tree.
        Assert.Equal(1, children.GetArrayLength());
        Assert.NotNull(Node(roots, "HVRCamera").GetProperty("instanceID").GetString());
        // Socket stays in the tree, but its only child Ice is inactive, so its child array is
        // empty.
        Assert.Empty(Node(roots, "Socket").GetProperty("child").EnumerateArray());
    }

    [Fact]
    public void Scene_json_keeps_quotes_brackets_and_far_coordinates()
    {
        HVRRenderMgrCore.CreateHVRCamera();
        new GameObject("Dfx", typeof(HVRDfx));
        Transform hud = new GameObject("Hud [1]").transform;
        Transform panel = Make("Panel \"A\"", hud).transform;
        // The text holds quotes, brackets, a newline and a backslash, so it only parses back equal
        // if the service escapes it correctly for JSON.
        Make("Say", panel, typeof(Text)).GetComponent<Text>().text = "say \"hi\" [x]\nnow \\o/";
        hud.position = new Vector3(1234.5f, 0f, -2000f);
        hud.rotation = Quaternion.Euler(0f, 90f, 0f);
        // The current culture is set to use a comma for decimals and a dot for grouping. The
        // dotted numbers expected below therefore show that the output ignores the current
        // culture.
        CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            EngineHost.Frame();
            JsonElement roots = JsonDocument.Parse(Ask("getAllGameObjects")).RootElement.GetProperty("GameObjects");
            JsonElement hudNode = Node(roots, "Hud [1]");
            JsonElement panelNode = Node(hudNode.GetProperty("child"), "Panel \"A\"");
            Assert.Equal("say \"hi\" [x]\nnow \\o/", Node(panelNode.GetProperty("child"), "Say").GetProperty("text").GetString());
            Assert.Equal("(1234.500,0.000,-2000.000)", hudNode.GetProperty("position").GetString());
            // rotation and quaternion are separate fields with different formats: three fixed
            // decimals here, and full float precision with no padding on the next line.
            Assert.Equal("(0.707,0.000,0.707,0.000)", hudNode.GetProperty("rotation").GetString());
            Assert.Equal("(0,0.70710677,0,0.70710677)", hudNode.GetProperty("quaternion").GetString());
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void Handler_hit_names_the_body_hit_by_the_controller_and_reports_misses()
    {
        new GameObject("Dfx", typeof(HVRDfx));
        EngineHost.Frame();
        // With neither controller object in the scene, the service reports that no handler exists.
        Assert.Equal("{\"error\":\"handler not found\"}", Ask("getHandlerHit"));

        new GameObject("RightController");
        // RightController keeps the identity rotation and faces +z. LeftController is turned 180
        // degrees to face -z, and nothing lies in front of either one yet.
        new GameObject("LeftController").transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Assert.Equal("{\"error\":\"object not hit\"}", Ask("getHandlerHit"));

        GameObject body = new GameObject("Target", typeof(Rigidbody));
        // A kinematic body is not moved by physics, so it stays at z = 5 in front of the right
        // controller while frames run.
        body.GetComponent<Rigidbody>().isKinematic = true;
        body.transform.position = new Vector3(0f, 0f, 5f);
        // The collider is on a child, yet the reply below names Target, the object that carries
        // the Rigidbody.
        Make("Selectable", body.transform, typeof(BoxCollider));
        Assert.Equal("Target", JsonDocument.Parse(Ask("getHandlerHit")).RootElement.GetProperty("name").GetString());
        Assert.Contains("\"name\":\"Target\"", Ask("getHandlerHit Right Controller"));
        // The left controller faces away from the target, so naming it gives a miss.
        Assert.Equal("{\"error\":\"object not hit\"}", Ask("getHandlerHit Left Controller"));
    }

    [Fact]
    public void Paused_app_does_not_answer_the_debug_client()
    {
        new GameObject("Dfx", typeof(HVRDfx));
        EngineHost.Frame();
        EngineHost.Pause(true);
        // While paused, the reply task finishes with null instead of an answer.
        Assert.Null(Ask("getHandlerHit"));
        EngineHost.Pause(false);
        Assert.Equal("{\"error\":\"handler not found\"}", Ask("getHandlerHit"));
    }

    [Fact]
    public void Request_waiting_when_the_app_pauses_gets_no_answer_instead_of_hanging()
    {
        new GameObject("Dfx", typeof(HVRDfx));
        EngineHost.Frame();
        Task<string> reply = Client.Request("getHandlerHit");
        // The sleep gives the request time to be pending before the pause starts.
        Thread.Sleep(100);
        EngineHost.Pause(true);
        try { Assert.True(reply.Wait(2000), "the request hangs while paused"); }
        finally { EngineHost.Pause(false); Ask("getAllGameObjects"); }
        Assert.Null(reply.Result);
        Assert.Equal("{\"error\":\"handler not found\"}", Ask("getHandlerHit"));
    }

    /// <summary>
    /// Without inlining, the local GameObject lives only in this method's frame. After the method
    /// returns, only the registry could still reach it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int RegisterAndDestroy(HVRGameObjectManager manager)
    {
        GameObject go = new GameObject("Gone");
        int id = manager.addGameObject(go);
        UnityEngine.Object.DestroyImmediate(go);
        return id;
    }

    [Fact]
    public void Registry_finds_objects_by_id_until_they_are_collected()
    {
        HVRRenderMgrCore.CreateHVRCamera();
        HVRGameObjectManager manager = HVRGameObjectManager.getManagerInstance();
        GameObject kept = new GameObject("Kept");
        int keptId = manager.addGameObject(kept);
        int goneId = RegisterAndDestroy(manager);
        // A full collection plus waiting for finalizers lets the destroyed, unreferenced object be
        // reclaimed before the lookups.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.Same(kept, manager.getGameObject(keptId));
        Assert.Null(manager.getGameObject(goneId));
    }

    [Fact]
    public void Without_an_HVRCamera_object_there_is_no_manager_and_the_app_quits()
    {
        // No HVRCamera was created in this test.
        Assert.True(HVRGameObjectManager.getManagerInstance() == null);
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void Log_calls_go_to_the_console_in_the_windows_editor_keeping_errors()
    {
        Application.platform = RuntimePlatform.WindowsEditor;
        string printed = Printed(() =>
        {
            EVDELIALogCore.LOGI("tag", "told");
            EVDELIALogCore.LOGE("tag", "failed");
        });
        // In the Windows editor the tag is dropped, an info message prints bare, and an error
        // message gets an "Error: " prefix.
        Assert.Equal("told" + Environment.NewLine + "Error: failed" + Environment.NewLine, printed);
    }

    [Fact]
    public void Input_manager_reads_the_controller_the_host_drives()
    {
        new GameObject("Input", typeof(HVRInputManager));
        EngineHost.Frame();
        // Index 1 is the controller the manager reads when both controllers are connected.
        HvrController right = HvrApi.Controllers[1];
        Assert.True(HVRInputManager.IsConnected);

        right.SetButton(ButtonType.ButtonConfirm, true);
        right.Rotation = Quaternion.Euler(0f, 90f, 0f);
        // A touch at y = -0.8 followed by y = 0.6 two frames later is read as an upward swipe. The
        // x change of 0.1 does not count as a swipe right.
        right.Touch(new Vector2(0f, -0.8f));
        EngineHost.Frame();
        Assert.True(HVRInputManager.ConfirmDown && HVRInputManager.ConfirmPressed && HVRInputManager.IsTouchPadTouchDown);
        Assert.Equal(90f, HVRInputManager.ControllerRotation.y, 3);

        right.Touch(new Vector2(0.1f, 0.6f));
        right.Release();
        EngineHost.Frame();
        Assert.True(HVRInputManager.ConfirmPressed && HVRInputManager.IsTouchPadSwipeUp && HVRInputManager.IsTouchPadTouchUp);
        // ConfirmDown is true only in the frame the button goes down, while ConfirmPressed stays
        // true as long as it is held.
        Assert.False(HVRInputManager.ConfirmDown || HVRInputManager.IsTouchPadSwipeRight);
        Assert.Equal(new Vector2(0.1f, 0.6f), HVRInputManager.TouchPadPosition);

        right.Connected = false;
        // No frame runs here, so IsConnected reads the controller's state directly.
        Assert.False(HVRInputManager.IsConnected);
    }

    [Fact]
    public void Input_manager_uses_the_second_controller_and_only_one_instance()
    {
        new GameObject("Input", typeof(HVRInputManager));
        HVRInputManager second = new GameObject("Input 2", typeof(HVRInputManager)).GetComponent<HVRInputManager>();
        EngineHost.Frame();
        // The second manager is disabled, so only one instance handles input.
        Assert.False(second.enabled);

        HvrApi.Controllers[0].SetButton(ButtonType.ButtonBack, true);
        EngineHost.Frame();
        // With both controllers connected, the back button on controller 0 is ignored.
        Assert.False(HVRInputManager.BackPressed);
    }

    [Fact]
    public void Input_manager_reads_a_single_controller()
    {
        HvrApi.Controllers[0].Connected = false;
        new GameObject("Input", typeof(HVRInputManager));
        EngineHost.Frame();
        HvrApi.Controllers[1].SetButton(ButtonType.ButtonConfirm, true);
        EngineHost.Frame();
        Assert.True(HVRInputManager.IsConnected && HVRInputManager.ConfirmDown);
    }

    [Fact]
    public void Camera_settings_reach_the_eye_and_ui_cameras()
    {
        GameObject rig = HVRRenderMgrCore.CreateHVRCamera();
        SetHVRCameraSettingsOnStart settings = new GameObject("Settings").AddComponent<SetHVRCameraSettingsOnStart>();
        settings.nearClipPlane = 0.05f;
        settings.fieldOfView = 100f;
        settings.solidColor = Color.red;
        // Solid-color clear flags turn the skybox off, which the assertion below checks.
        settings.clearFlags = CameraClearFlags.SolidColor;
        EngineHost.Frame();

        Assert.Equal(0.05f, HVRPluginCore.nearClipPlane);
        Assert.False(HVRCamCore.skyBoxEnabled);
        Camera[] cameras = rig.GetComponentsInChildren<Camera>();
        // The rig's three cameras all receive the field of view and background color from the
        // separate settings object.
        Assert.Equal(3, cameras.Length);
        Assert.All(cameras, c => Assert.True(c.fieldOfView == 100f && c.backgroundColor == Color.red));
    }
}
