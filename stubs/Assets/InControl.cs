// Stand-in for the InControl gamepad input library: a gamepad device whose state the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        LeftStickX, LeftStickY, RightStickX, RightStickY,
        Action1, Action2, Action3, Action4, LeftBumper, RightBumper, Start
    }

    public static class InputManager
    {
        static readonly InputDevice device = new InputDevice();

        public static InputDevice ActiveDevice { get { return device; } }
        public static bool InvertYAxis { get; set; }
        /// <summary>Set by the host when it attaches or removes a gamepad.</summary>
        public static int NumAttachedJoysticks { get; set; }
    }

    public class InputControl
    {
        internal static readonly InputControl Null = new InputControl(null, "None", false);
        readonly InputDevice device;
        internal readonly bool isButton;
        internal float pending, value, previous;

        internal InputControl(InputDevice device, string handle, bool isButton) { this.device = device; Handle = handle; this.isButton = isButton; }

        public string Handle { get; private set; }
        public float Value { get { if (device != null) device.Commit(); return value; } }
        public bool IsPressed { get { return Down(Value); } }
        public bool WasPressed { get { return IsPressed && !Down(previous); } }
        public bool WasReleased { get { return !IsPressed && Down(previous); } }
        static bool Down(float v) { return v > 0.5f || v < -0.5f; }
    }

    public class TwoAxisInputControl
    {
        readonly InputControl x, y;
        internal TwoAxisInputControl(InputControl x, InputControl y) { this.x = x; this.y = y; }
        public Vector2 Vector { get { return new Vector2(x.Value, y.Value); } }
    }

    /// <summary>The gamepad. The host sets control values at any time; the device takes them in once
    /// per engine frame, so WasPressed/WasReleased hold for exactly the frame after the change.</summary>
    public class InputDevice
    {
        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
        int frame = -1;

        internal InputDevice()
        {
            // Handles as an unknown Android gamepad reports them: "Button N" after its joystick button.
            var buttons = new[] { InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
                                  InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.Start };
            var numbers = new[] { 0, 1, 2, 3, 4, 5, 10 };
            for (int i = 0; i < buttons.Length; i++) controls[buttons[i]] = new InputControl(this, "Button " + numbers[i], true);
            foreach (var axis in new[] { InputControlType.LeftStickX, InputControlType.LeftStickY, InputControlType.RightStickX, InputControlType.RightStickY })
                controls[axis] = new InputControl(this, axis.ToString(), false);
        }

        /// <summary>Host side: press (1) or release (0) a button, or move a stick axis (-1..1).</summary>
        public void SetControl(InputControlType control, float value) { Sync(); controls[control].pending = value; }

        // The engine was reset (its frame count went back): the pad starts again released.
        void Sync()
        {
            if (Time.frameCount >= frame) return;
            frame = -1;
            foreach (var c in controls.Values) c.pending = c.value = c.previous = 0f;
        }

        internal void Commit()
        {
            Sync();
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;
            foreach (var c in controls.Values)
            {
                c.previous = c.value;
                c.value = c.pending;
            }
        }

        public InputControl GetControl(InputControlType control) { return controls[control]; }
        public InputControl Action1 { get { return controls[InputControlType.Action1]; } }
        public InputControl Action2 { get { return controls[InputControlType.Action2]; } }
        public InputControl Action3 { get { return controls[InputControlType.Action3]; } }
        public InputControl Action4 { get { return controls[InputControlType.Action4]; } }
        public InputControl LeftBumper { get { return controls[InputControlType.LeftBumper]; } }
        public InputControl RightBumper { get { return controls[InputControlType.RightBumper]; } }
        public float LeftStickX { get { return controls[InputControlType.LeftStickX].Value; } }
        public TwoAxisInputControl LeftStick { get { return new TwoAxisInputControl(controls[InputControlType.LeftStickX], controls[InputControlType.LeftStickY]); } }
        public TwoAxisInputControl RightStick { get { return new TwoAxisInputControl(controls[InputControlType.RightStickX], controls[InputControlType.RightStickY]); } }

        /// <summary>The first button held down, or a control that reads as nothing pressed.</summary>
        public InputControl AnyButton
        {
            get
            {
                foreach (var c in controls.Values) if (c.isButton && c.IsPressed) return c;
                return InputControl.Null;
            }
        }
    }
}
