using UnityEngine;

/// <summary>
/// Beam effect that stretches from its own position to EndPointTransform: it is turned to face the
/// end point and scaled along its forward axis to the distance, so a unit-long beam model reaches
/// it exactly.
/// </summary>
public class BeamFX : MonoBehaviour
{
    public Transform EndPointTransform;

    private void OnDisable()
    {
        // Pooled beams get a new end point on their next use.
        EndPointTransform = null;
    }

    private void LateUpdate()
    {
        if (EndPointTransform == null)
        {
            return;
        }

        Vector3 toEnd = EndPointTransform.position - transform.position;
        if (toEnd.sqrMagnitude <= 0f)
        {
            return;
        }

        transform.rotation = Quaternion.LookRotation(toEnd);
        Vector3 scale = transform.localScale;
        scale.z = toEnd.magnitude;
        transform.localScale = scale;
    }
}
