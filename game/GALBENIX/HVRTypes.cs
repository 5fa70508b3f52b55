using UnityEngine;
using System;

namespace GALBENIX
{
    /// <summary>
    /// Per-controller access. Int-returning calls use 0 for success and other values for failure.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Get controller status.
        /// </summary>
        /// <returns>Controller status, refer to { ControllerStatus }.</returns>
        ControllerStatus GetControllerStatus();

        /// <summary>
        /// Check whether the controller is available.
        /// </summary>
        bool IsAvailable();

        /// <summary>
        /// 中心点校准
        /// </summary>
        /// <returns></returns>
        int ResetCenter();

        /// <summary>
        /// Get controller type.
        /// </summary>
        /// <returns>Controller type, refer to { ControllerType }.</returns>
        ControllerType GetControllerType();
        /// <summary>
        /// Get the battery percentage of the controller.
        /// </summary>
        /// <remarks>
        /// The battery percentage is between 0 and 100.
        /// </remarks>
        int GetBatteryLevel();
        /// <summary>
        /// Get the rotation and position of the controller.
        /// </summary>
        /// <param name="pose">The rotation and position of the controller.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int GetPosture(ref Posture pose);


        /// <summary>
        /// Get the trigger raw data of the controller.
        /// </summary>
        /// <param name="data">The prezzed level of the trigger.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int GetTriggerData(ref float data);

        /// <summary>
        /// Get the gyroscope of the controller.
        /// </summary>
        /// <param name="gyroscope">The gyroscope of the controller.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int GetGyroscope(ref UnityEngine.Vector3 gyroscope);

        /// <summary>
        /// Get the accelerometer of the controller.
        /// </summary>
        /// <param name="accelerometer">The accelerometer of the controller.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int GetAccelerometer(ref UnityEngine.Vector3 accelerometer);

        /// <summary>
        /// Check whether the touch pad is touched.
        /// </summary>
        /// <returns>
        /// true for touched, false for released or not connected or unsupported.
        /// </returns>
        bool IsTouchpadTouching();

        /// <summary>
        /// Check whether the touch pad is touched.
        /// </summary>
        /// <returns>
        /// true for touched, false for released or not connected or unsupported.
        /// </returns>
        bool IsTouchpadTouchDown();

        /// <summary>
        /// Check whether the touch pad is active.
        /// </summary>
        /// <returns>
        /// true for been released, false for not released or not connected or unsupported.
        /// </returns>
        bool IsTouchpadTouchUp();

        /// <summary>
        /// Get the touch point position.
        /// </summary>
        int GetTouchpadTouchPos(ref UnityEngine.Vector2 pos);

        /// <summary>
        /// Return whether touch pad swipes up.
        /// </summary>
        /// <remarks>
        /// If not touched, or player doesn't touch or movement is too small, return false.
        /// </remarks>
        bool IsTouchpadSwipeUp();

        /// <summary>
        /// Return whether touch pad swipes down.
        /// </summary>
        /// <remarks>
        /// If not touched, or player doesn't touch or movement is too small, return false.
        /// </remarks>
        bool IsTouchpadSwipeDown();

        /// <summary>
        /// Return whether touch pad swipes left.
        /// </summary>
        /// <remarks>
        /// If not touched, or player doesn't touch or movement is too small, return false.
        /// </remarks>
        bool IsTouchpadSwipeLeft();

        /// <summary>
        /// Return whether touch pad swipes right.
        /// </summary>
        /// <remarks>
        /// If not touched, or player doesn't touch or movement is too small, return false.
        /// </remarks>
        bool IsTouchpadSwipeRight();

        /// <summary>
        /// Check whether the given button is pressed(Touch pad is also regarded as a button).
        /// </summary>
        /// <param name="button">button type</param>
        /// <returns>
        /// true - button is pressed.
        /// false - button is not pressed, or not connected or unsupported.
        /// </returns>
        bool IsButtonPressed(ButtonType button);

        /// <summary>
        /// Check whether the givenbutton is down from up(Touch pad is also regarded as a button).
        /// </summary>
        /// <returns>
        /// true - button changed from up to down.
        /// false - button is pressed last time, or not connected or unsupported.
        /// </returns>
        bool IsButtonDown(ButtonType button);

        /// <summary>
        /// Return whether the given button is up(Touch pad is also regarded as a button).
        /// </summary>
        /// <returns>
        /// true - button changed from down to up.
        /// false - button is not pressed last time, or not connected or unsupported.
        /// </returns>
        bool IsButtonUp(ButtonType button);

        /// <summary>
        /// Set the amplitude and duration time of the controller vibrate. Master role is valid.
        /// </summary>
        /// <param name="amplitude">Amplitude of the vibrate, in the range of [-1, 255], -1 as cancel vibration.</param>
        /// <param name="durationTimeMs">Duration time of the vibrate, in miliseconds.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int StartVibrate(int amplitude, long durationTimeMs);

        /// <summary>
        /// 开始震动
        /// <remarks>Master role is valid.</remarks>
        /// </summary>
        /// <returns>0 for success, other values for failure.</returns>
        [Obsolete("Use {StartVibrate} instead.")]
        int StartVibration();

        /// <summary>
        /// 结束震动
        /// <remarks>Master role is valid.</remarks>
        /// </summary>
        /// <returns>0 for success, other values for failure.</returns>
        [Obsolete("Use {StartVibrate} instead.")]
        int StopVibration();
    }


    /// <summary>
    /// Enumerates controllers and shared settings. Controllers are addressed by the indices from
    /// GetValidIndices.
    /// </summary>
    public interface IControllerHandle
    {
        /// <summary>
        /// 事件回调
        /// </summary>
        event EventHandler ControllerStatusEventHandler;

        /// <summary>
        /// Get connnected controller indices.
        /// </summary>
        /// <returns>A list of config indices.</returns>
        Int32[] GetValidIndices();

        /// <summary>
        /// 根据index初始化对应控制器
        /// </summary>
        /// <param name="index">控制器在系统中的唯一标识</param>
        /// <returns></returns>
        IController GetControllerByIndex(System.Int32 index);

        /// <summary>
        /// 获取左右手模式
        /// </summary>
        /// <returns>true:左手模式; false:右手模式</returns>
        Boolean IsLeftHandMode();

        /// <summary>
        /// Set the value of the setting.
        /// </summary>
        /// <param name="type">The type of the setting, {CONTROLLER_SETTING_LANGUAGE} or {CONTROLLER_SETTING_CONFIG_INDEX}.</param>
        /// <param name="value">The value of the setting.</param>
        /// <returns>0 for success, otherwise fail.</returns>
        Int32 SetValue(String type, String value);

        /// <summary>
        /// Get the value of the setting.
        /// </summary>
        /// <param name="type">The type of the setting, {CONTROLLER_SETTING_LANGUAGE} or {CONTROLLER_SETTING_CONFIG_INDEX}.</param>
        /// <param name="value">[in/out] The value of the setting, the value size shoule be greater than 1.</param>
        /// <param name="size">THe size of the value.</param>
        /// <returns>0 for success, otherwise fail.</returns>
        Int32 GetValue(String type, ref String value, Int32 size);
    }
}
