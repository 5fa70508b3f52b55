// Stand-in for the headset SDK's renderer: its camera rig (HVRRenderMgrCore, HVRCamCore, HVRCamUICore) and HVRPluginCore; they keep what they are given.
using UnityEngine;

namespace GALBENIX
{
    /// <summary>
    /// The render manager on the "HVRCamera" object. Like the SDK, it sets up the device side's
    /// logging when it wakes.
    /// </summary>
    public class HVRRenderMgrCore : MonoBehaviour
    {
        public static bool mIsSinglePass = false;

        void Awake()
        {
            EVDELIALogCore.GetAndroidLogClass();
        }

        /// <summary>
        /// Builds the SDK's camera rig: "HVRCamera" / "Camera Center" / the eye cameras ("Left
        /// Camera" and "Right Camera", or "Single Camera" when single pass) and the "UI Camera".
        /// </summary>
        public static GameObject CreateHVRCamera()
        {
            GameObject root = new GameObject("HVRCamera", typeof(HVRRenderMgrCore));
            Transform center = new GameObject("Camera Center").transform;
            center.SetParent(root.transform, false);
            if (mIsSinglePass)
            {
                new GameObject("Single Camera", typeof(HVRCamCore)).transform.SetParent(center, false);
            }
            else
            {
                new GameObject("Left Camera", typeof(HVRCamCore)).transform.SetParent(center, false);
                new GameObject("Right Camera", typeof(HVRCamCore)).transform.SetParent(center, false);
                center.Find("Left Camera").localPosition = new Vector3(-0.032f, 0f, 0f);
                center.Find("Right Camera").localPosition = new Vector3(0.032f, 0f, 0f);
            }
            new GameObject("UI Camera", typeof(HVRCamUICore)).transform.SetParent(center, false);
            return root;
        }
    }

    /// <summary>
    /// An eye camera of the rig.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class HVRCamCore : MonoBehaviour
    {
        public static bool skyBoxEnabled = true;
        public static Material skyBoxMaterial = null;

        public static void UseSkyBox(bool enable, Material material)
        {
            skyBoxEnabled = enable;
            skyBoxMaterial = material;
        }
    }

    /// <summary>
    /// The rig's UI camera.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class HVRCamUICore : MonoBehaviour
    {
    }

    public static class HVRPluginCore
    {
        public static float nearClipPlane = 0.1f;
        public static float farClipPlane = 1000f;

        public static void HVR_SetClipPlaneParams(float near, float far)
        {
            nearClipPlane = near;
            farClipPlane = far;
        }
    }
}
