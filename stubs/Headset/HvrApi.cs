// Stand-in for the headset SDK's device side: HvrApi, its controller handle, and the two simulated controllers the host drives.
using UnityEngine;
using System;

namespace GALBENIX
{
    public static class HvrApi
    {
        /// <summary>
        /// The simulated controllers, by index (1 is the right hand). The host sets their state.
        /// </summary>
        public static readonly HvrController[] Controllers = { new HvrController(), new HvrController() };

        static readonly ControllerHandle handle = new ControllerHandle();

        public static IControllerHandle GetControllerHandle()
        {
            return handle;
        }

        /// <summary>
        /// Puts fresh controllers in place (tests).
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < Controllers.Length; i++)
            {
                Controllers[i] = new HvrController();
            }
        }

        class ControllerHandle : IControllerHandle
        {
            public event EventHandler ControllerStatusEventHandler;

            /// <summary>
            /// The indices of the connected controllers.
            /// </summary>
            public Int32[] GetValidIndices()
            {
                return Array.FindAll(new Int32[] { 0, 1 }, i => Controllers[i].Connected);
            }

            public IController GetControllerByIndex(Int32 index)
            {
                return index >= 0 && index < Controllers.Length ? Controllers[index] : null;
            }

            public Boolean IsLeftHandMode() { throw new NotSupportedException(); }
            public Int32 SetValue(String type, String value) { throw new NotSupportedException(); }
            public Int32 GetValue(String type, ref String value, Int32 size) { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// One simulated controller. The host sets connection, buttons, trigger, touchpad and pose; a
    /// change made between engine frames shows its down/up edge during the next frame only.
    /// </summary>
    public class HvrController : IController
    {
        /// <summary>
        /// Touchpad coordinates run from -1 to 1 on each axis, y up. A touch that ends at least this
        /// far from where it began, along its main axis, is a swipe that way.
        /// </summary>
        public const float SwipeDistance = 0.5f;

        public bool Connected = true;
        public float Trigger;
        public Quaternion Rotation = Quaternion.identity;
        public Vector3 Position;

        readonly bool[] held = new bool[7];
        readonly int[] downAt = new int[7];
        readonly int[] upAt = new int[7];
        bool touching;
        int touchDownAt, touchUpAt, swipeAt;
        Vector2 touchPos, touchStart, swipe;

        static int NextFrame { get { return Time.frameCount + 1; } }

        bool Now(int frame)
        {
            return Connected && frame == Time.frameCount;
        }

        // ---- host side

        public void SetButton(ButtonType button, bool down)
        {
            int b = (int)button;
            if (held[b] == down)
            {
                return;
            }
            held[b] = down;
            if (down)
            {
                downAt[b] = NextFrame;
            }
            else
            {
                upAt[b] = NextFrame;
            }
        }

        /// <summary>
        /// A finger touches the pad, or moves on it, at this position.
        /// </summary>
        public void Touch(Vector2 position)
        {
            if (!touching)
            {
                touching = true;
                touchDownAt = NextFrame;
                touchStart = position;
            }
            touchPos = position;
        }

        /// <summary>
        /// The finger leaves the pad; a long enough move from where it touched down is a swipe.
        /// </summary>
        public void Release()
        {
            if (!touching)
            {
                return;
            }
            touching = false;
            touchUpAt = NextFrame;
            Vector2 d = touchPos - touchStart;
            if (Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y)) >= SwipeDistance)
            {
                swipeAt = touchUpAt;
                swipe = d;
            }
        }

        // ---- IController

        public ControllerStatus GetControllerStatus()
        {
            return Connected ? ControllerStatus.ControllerStatusConnected : ControllerStatus.ControllerStatusDisconnected;
        }

        public bool IsAvailable()
        {
            return Connected;
        }

        public int GetPosture(ref Posture pose)
        {
            if (!Connected)
            {
                return -1;
            }
            pose.rotation = Rotation;
            pose.position = Position;
            pose.trackStatus = TrackStatus.Tracking;
            return 0;
        }

        public int GetTriggerData(ref float data)
        {
            if (!Connected)
            {
                return -1;
            }
            data = Trigger;
            return 0;
        }

        public bool IsTouchpadTouching() { return Connected && touching; }
        public bool IsTouchpadTouchDown() { return Now(touchDownAt); }
        public bool IsTouchpadTouchUp() { return Now(touchUpAt); }

        public int GetTouchpadTouchPos(ref Vector2 pos)
        {
            if (!Connected)
            {
                return -1;
            }
            pos = touchPos;
            return 0;
        }

        public bool IsTouchpadSwipeUp() { return Now(swipeAt) && swipe.y >= Mathf.Abs(swipe.x); }
        public bool IsTouchpadSwipeDown() { return Now(swipeAt) && -swipe.y >= Mathf.Abs(swipe.x); }
        public bool IsTouchpadSwipeLeft() { return Now(swipeAt) && -swipe.x > Mathf.Abs(swipe.y); }
        public bool IsTouchpadSwipeRight() { return Now(swipeAt) && swipe.x > Mathf.Abs(swipe.y); }

        public bool IsButtonPressed(ButtonType button) { return Connected && held[(int)button]; }
        public bool IsButtonDown(ButtonType button) { return Now(downAt[(int)button]); }
        public bool IsButtonUp(ButtonType button) { return Now(upAt[(int)button]); }

        public int ResetCenter() { throw new NotSupportedException(); }
        public ControllerType GetControllerType() { throw new NotSupportedException(); }
        public int GetBatteryLevel() { throw new NotSupportedException(); }
        public int GetGyroscope(ref Vector3 gyroscope) { throw new NotSupportedException(); }
        public int GetAccelerometer(ref Vector3 accelerometer) { throw new NotSupportedException(); }
        public int StartVibrate(int amplitude, long durationTimeMs) { throw new NotSupportedException(); }
        public int StartVibration() { throw new NotSupportedException(); }
        public int StopVibration() { throw new NotSupportedException(); }
    }
}
