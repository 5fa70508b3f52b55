using UnityEngine;

namespace GALBENIX
{
    /// <summary>
    /// Plain key/value pair of strings.
    /// </summary>
    public struct ReceiveMessage
    {
        public string key;
        public string value;
    }
        
    /// <summary>
    /// Every counter is a double, including the frame counts.
    /// </summary>
    public struct RenderStatistics
    {
       public double  SubmitFrameRate;
       public double RenderFrameRate;
       public double ATWFrameCnt;
       public double AvgRenderCost;
       public double TimeoutFrameCnt;
       public double ContinousTimeoutCnt;
    };

    public struct SensorData
    {
        /// <summary>
        /// Raw sensor vectors as reported by the device, without Unity-side conversion.
        /// </summary>
        public Vector3 gypo;
        public Vector3 accel;
        public Vector3 mag;

        /// <summary>
        /// Unsigned timestamp for the prediction target.
        /// </summary>
        public ulong predictTime;

    };


    /// <summary>
    /// Generations run from 0 upward. NOT_FOUND and UNKNOWN sit at 65534 and 65535, well above
    /// them.
    /// </summary>
    public enum HelmetModel
    {
        HVR_HELMET_FIRST_GEN = 0,
        HVR_HELMET_SECOND_GEN,
        HVR_HELMET_THIRD_GEN,
        HVR_HELMET_FOURTH_GEN,
        HVR_HELMET_NOT_FOUND = 65534,
        HVR_HELMET_UNKNOWN = 65535
    };

    /// <summary>
    /// Helmet pose and reset calls. The int returns are 0 for success.
    /// </summary>
    public interface IHelmetHandle
    {
        bool IsAvailable();


        /// <summary>
        /// Get the pose of the head(helmet) in world space.
        /// </summary>
        /// <param name="posture">The pose(position and quaternion) of the head(helmet) in world space.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int GetPosture(ref Posture posture);


        /// <summary>
        /// Get the sensor raw data of the helmet.
        /// </summary>
        /// <param name="sensor">[out] The sensor raw data of the helmet.</param>
        /// <returns>0 for success, other values for failure.</returns>
        int GetSensorInfo(ref SensorData sensor);

        /// <summary>
        /// Reset the position and the Yaw direction of the head.
        /// </summary>
        /// <remarks>
        /// This function should only be called when the head is in the specified position,
        /// the Yaw direction of the current head will be take as the second-person perspective direction.
        /// </remarks>
        /// <returns>0 for success, other values for failure.</returns>
        int ResetCenter();

        /// <summary>
        /// Reset the orientation(pitch and roll) of the head.
        /// </summary>
        int ResetOrientation();

        /// <summary>
        /// Reset the yaw direction of the head.
        /// </summary>
        int ResetYaw();

        /// <summary>
        /// Reset the position of the head.
        /// </summary>
        int ResetPosition();

        /// <summary>
        /// Set the rotation lock state of the helmet.
        /// Defaults to false. This method only working on HAD helmet, no result and no side-effect on other device.
        /// </summary>
        /// <param name="enable">true if enable pose lock, otherwise return false.</param>
        int SetPoseLock(bool enable);

        /// <summary>
        /// Set the position lock state of the helmet.
        /// Defaults to false. This method only working on HAD helmet, no result and no side-effect on other device.
        /// </summary>
        /// <param name="enable">true if enable position lock, otherwise return false.</param>
        int SetPositionLock(bool enable);

        /// <summary>
        /// Get the helmet model of the helmet
        /// </summary>
        /// <param name="helmetModel">model of the helmet.</param>
        int GetHelmetInfo(ref HelmetModel helmetModel);
    }
}
