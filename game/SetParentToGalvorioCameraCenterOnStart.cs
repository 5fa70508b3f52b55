/*
 * On start, if both references are set, moves targetChild under the "Camera Center" child of the
 * given camera transform. Its local position and rotation are then reset to zero.
 */
using UnityEngine;

public class SetParentToGalvorioCameraCenterOnStart : MonoBehaviour {
	public Transform hvrCameraGameObject;
	public Transform targetChild;

	private const string NAME_CENTER_CAMERA = "Camera Center";

    // Use this for initialization
    void Start () {
		if (hvrCameraGameObject && targetChild) 
		{
			Transform centerGalvorioCamera = hvrCameraGameObject.Find (NAME_CENTER_CAMERA);
			targetChild.SetParent (centerGalvorioCamera);
			targetChild.transform.localPosition = Vector3.zero;
			targetChild.transform.localRotation = Quaternion.identity;
		}
	}
}
