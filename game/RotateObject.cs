/*
 * Rotates a transform about a local axis in steps timed on sim time rather than every frame,
 * turning by Rate times the sim time between steps.
 */
using UnityEngine;
/// <summary>
/// rotates an object around an axis at a fixed rate
/// </summary>
public class RotateObject : MonoBehaviour {
    private float mInterval;
    private float mNextTime;
    private float mPreviousTime;
    public Transform targetTransform;
    public float Rate = 1.0f;
    public Vector3 Axis = Vector3.forward;
    public float UpdateInterval = 0.0333f;
    public float IntervalRandomRange = 0.05f;

    void OnEnable() {
        // Each enable picks an interval within IntervalRandomRange of UpdateInterval, so 0.0333
        // with 0.05 gives roughly 0.0316 to 0.035 seconds.
        mInterval = Random.Range(UpdateInterval * (1 - IntervalRandomRange), UpdateInterval * (1 + IntervalRandomRange));
        mNextTime = mPreviousTime = SimTime.time;

        if (targetTransform == null) targetTransform = transform;
    }

    void Update() {
        if (SimTime.time < mNextTime) {
            return;
        }
        // This is the gap between the last two scheduled times: zero on the first step after
        // enabling, then the interval plus how late the previous step ran.
        float deltaTime = (mNextTime - mPreviousTime);
        RotateTransform(targetTransform, deltaTime);
        mPreviousTime = mNextTime;
        mNextTime = SimTime.time + mInterval;
    }

    void RotateTransform(Transform t, float deltaTime) {
        t.Rotate(Axis * deltaTime * Rate, Space.Self);
    }
  
}
