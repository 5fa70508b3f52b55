/*
 * When OnChanged is called, places this object Offset units from the target along the line from
 * the target to itself, facing along that line and tipped 90 degrees about its own right axis.
 */
using UnityEngine;

public class SnapToRotatedOffset : MonoBehaviour {

    public Transform TargetTransform;
    public float Offset;
    public Vector3 UpAxis = Vector3.up;
	
	public void OnChanged() {
        if (TargetTransform == null) return;

        Vector3 surfaceNormal = (transform.position - TargetTransform.position).normalized;
        // An object exactly on the target has no direction, so its own up axis is used instead.
        if (surfaceNormal == Vector3.zero) {
            surfaceNormal = transform.up;
            transform.localPosition = surfaceNormal * Offset;
        }
        transform.rotation = Quaternion.LookRotation(-surfaceNormal);
        transform.Rotate(Vector3.right, -90, Space.Self);

        transform.position = TargetTransform.position + (surfaceNormal * Offset);
	}
}
