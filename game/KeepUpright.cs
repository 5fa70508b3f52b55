/*
 * Each LateUpdate after the transform has changed, levels the rotation by zeroing the forward
 * vector's vertical part. That vector comes from the current heading, or with LockRotation from
 * the heading saved at Start; pitch and roll are lost.
 */
using UnityEngine;

public class KeepUpright : MonoBehaviour
{
    public bool LockRotation = false;

    private Vector3 mInitialForward;
    private Vector3 mScaleVector = new Vector3(1, 0, 1);

    private void Start()
    {
        mInitialForward = transform.forward;
    }

    private void LateUpdate()
    {
        if (transform.hasChanged)
        {
            if (LockRotation)
            {
                transform.rotation = Quaternion.LookRotation(Vector3.Scale(mInitialForward, mScaleVector));
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(Vector3.Scale(transform.forward, mScaleVector));
            }
        }
    }
}
