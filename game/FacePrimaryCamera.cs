using UnityEngine;

/// <summary>
/// Billboard: turns this object every frame so its forward points away from the primary camera,
/// which keeps text and bars readable. Owners switch it off while they are hidden.
/// </summary>
public class FacePrimaryCamera : MonoBehaviour
{
    private void LateUpdate()
    {
        if (CameraManager.Instance == null)
        {
            return;
        }

        Transform cameraTransform = CameraManager.Instance.GetCameraTransform(eCameraType.Primary);
        Vector3 away = transform.position - cameraTransform.position;
        if (away.sqrMagnitude > 0f)
        {
            transform.rotation = Quaternion.LookRotation(away, cameraTransform.up);
        }
    }
}
