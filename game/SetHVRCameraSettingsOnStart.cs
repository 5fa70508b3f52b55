/*
 * On start, pushes inspector values to the HVR plugin. The clip planes go to the plugin, and the
 * skybox is used only when clearFlags is Skybox.
 */
using UnityEngine;
using GALBENIX;

public class SetHVRCameraSettingsOnStart : MonoBehaviour {
	public Color solidColor;
	public Material skyboxMaterial;
	public float nearClipPlane = 0.1f;
	public float farClipPlane = 1000f;
	public float fieldOfView = 90f;
	public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

	void Start () {
		HVRPluginCore.HVR_SetClipPlaneParams (nearClipPlane, farClipPlane);
		HVRCamCore.UseSkyBox (clearFlags == CameraClearFlags.Skybox, skyboxMaterial);
		HVRCamCore[] cores = FindObjectsOfType<HVRCamCore> ();
        // Every HVRCamCore and HVRCamUICore camera in the scene then gets the same field of view
        // and background color.
        foreach (HVRCamCore core in cores)
        {
			Camera cam = core.GetComponent<Camera> ();
			cam.fieldOfView = fieldOfView;
            cam.backgroundColor = solidColor;
        }
		HVRCamUICore[] uiCores = FindObjectsOfType<HVRCamUICore> ();
		foreach (HVRCamUICore uiCore in uiCores) 
 		{
			Camera cam = uiCore.GetComponent<Camera> ();
			cam.fieldOfView = fieldOfView;
			cam.backgroundColor = solidColor;
		}
	}
}
