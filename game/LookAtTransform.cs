/*
 * Each frame, when a target is set, points this object's forward axis at the target's position.
 */
using UnityEngine;

public class LookAtTransform : MonoBehaviour
{
    public Transform TargetTransform;

    private void Start()
    {

    }

    private void Update()
    {
        if (TargetTransform != null)
        {
            Vector3 diff = TargetTransform.position - transform.position;
            transform.rotation = Quaternion.LookRotation(diff.normalized);
        }
    }
}
