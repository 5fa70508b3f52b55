using UnityEngine;


namespace GALBENIX
{
    /// <summary>
    /// Controller status event id type.
    /// </summary>
    public enum ControllerEvent
    {
        /// <summary>
        /// Controller is connected event.
        /// </summary>
        ControllerEventConnected = 0x2000001,
        /// <summary>
        /// Controller is disconneted event.
        /// </summary>
        ControllerEventDisconnected,
        /// <summary>
        /// Controller is in low power event.
        /// </summary>
        ControllerEventLowPower,
        /// <summary>
        /// Controller is reset event. Some state may changed after reset, such as yaw direction.
        /// </summary>
        ControllerEventReset
    }

    /// <summary>
    /// Error takes the next implicit value, 4.
    /// </summary>
    public enum ControllerStatus
    {
        /// <summary>
        /// Controller is disconneted status.
        /// </summary>
        ControllerStatusDisconnected = 0,
        /// <summary>
        /// Controller is scanning status.
        /// </summary>
        ControllerStatusScanning = 1,
        /// <summary>
        /// Controller is connecting status.
        /// </summary>
        ControllerStatusConnecting = 2,
        /// <summary>
        /// Controller is connected status.
        /// </summary>
        ControllerStatusConnected = 3,
        /// <summary>
        /// Controller is in error status.
        /// </summary>
        ControllerStatusError
    }

    /// <summary>
    /// Controller type.
    /// </summary>
    public enum ControllerType
    {
        /// <summary>
        /// 3 Degrees of Freedom controller.
        /// </summary>
        Controller3DOF = 0,
        /// <summary>
        /// 6 Degrees of Freedom controller.
        /// </summary>
        Controller6DOF = 1,
        /// <summary>
        /// Controller for gaming.
        /// </summary>
        ControllerGaming = 2,
        /// <summary>
        /// Controller for system standard.
        /// </summary>
        ControllerSysStd = 3,
        /// <summary>
        /// Controller for other purpose.
        /// </summary>
        ControllerOther
    }

    /// <summary>
    /// Controller button type.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// Home button.
        /// </summary>
        ButtonHome = 0,
        /// <summary>
        /// Back button.
        /// </summary>
        ButtonBack = 1,
        /// <summary>
        /// Volume Increase button.
        /// </summary>
        ButtonVolumeInc = 2,
        /// <summary>
        /// Volume Decrease button.
        /// </summary>
        ButtonVolumeDec = 3,
        /// <summary>
        /// Confirm button.
        /// </summary>
        ButtonConfirm = 4,
        /// <summary>
        /// Trigger as a button.
        /// </summary>
        ButtonTrigger = 5,
        /// <summary>
        /// Touch pad as a button.
        /// </summary>
        ButtonTouchPad = 6
    }

    /// <summary>
    /// Gaze function event type. 
    /// </summary>
    public enum GazeEvent
    {
        /// <summary>
        /// Gaze module is connected event.
        /// </summary>
        GazeEventConnected = 0x4000001,
        /// <summary>
        /// Gaze module is disconnected event.
        /// </summary>
        GazeEventDisconnected = 0x4000002,
        /// <summary>
        /// User has blinked with his/her eyes.
        /// <para>Only available when gazing function is enabled and {BlinkParam.isOpen} is true.</para>
        /// </summary>
        GazeEventBlink = 0x4000003
    }

    /// <summary>
    /// Describle a ray's position and direction in world space.
    /// </summary>
    public struct Posture
    {
        /// <summary>
        /// Ray's rotation in world space.
        /// </summary>
        public Quaternion rotation;
        /// <summary>
        /// Position of ray's start point in world space.
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// Controller track status.
        /// </summary>
        public TrackStatus trackStatus;
    }


    /// <summary>
    /// Controller track status.
    /// </summary>
    public enum TrackStatus
    {
        /// <summary>
        /// Controller  is tracking.
        /// </summary>
        Tracking = 0,
        /// <summary>
        /// Controller  is untracking.
        /// </summary>
        Untracking
    }
}
