using UnityEngine;
using System;

namespace GALBENIX
{
    /// <summary>
    /// 眨眼功能
    /// </summary>
    public struct BlinkParam
    {
        /// <summary>
        /// Blink parameters filled by GetBlinkParam. isOpen gates the blink event.
        /// </summary>
        public double alpha;
        public double beta;
        public bool isBlink;
        public bool isOpen;
    }

    /// <summary>
    /// 注视功能
    /// </summary>
    public interface IGazingHandle
    {
        /// <summary>
        /// 事件回调
        /// </summary>
        event EventHandler GazingEventHandler;

        /// <summary>
        /// Check whether gazing function is available.
        /// </summary>
        /// <returns>
        /// True for available, false for unavailable.
        /// </returns>
        Boolean IsAvailable();


        /// <summary>
        /// Set the information for the calibration point.
        /// </summary>
        /// <param name="point">Point in 2D screen coordinator.</param>
        /// <param name="flag">bit0: 0-start or 1-reset, bit1: 0-not finish, 1-finish.</param>
        /// <returns>0 for success, other values for failure.</returns>
        Int32 SetGazeCalibrationPoint(Vector2 point, UInt32 flag);

        /// <summary>
        /// Wait for the calibration result.
        /// </summary>
        /// <returns>0 for success, other values for failure.</returns>
        Int32 CheckGazeCalibrationResult();

        /// <summary>
        /// Get the user gaze point position.
        /// </summary>
        /// <param name="position">The user gaze point position.</param>
        /// <returns>0 for success, other values for failure.</returns>
        Int32 GetPointPosition(ref Vector2 position);

        /// <summary>
        /// Get user's blink state info.
        /// </summary>
        /// <param name="param">user's blink state info.</param>
        /// <returns>0 for success, other values for failure.</returns>
        Int32 GetBlinkParam(ref BlinkParam param);
    }
}
