/*
 * Tilts a bike's visual root each frame: it leans into turns, measured from the change in the
 * root's forward direction, and lifts into a wheelie while the speed stat's bonus keeps rising.
 * OnEntityLinked supplies the speed stat, and until it does only lean is worked out. Both angles
 * ease toward their targets and are written together as the root's local rotation.
 */
using UnityEngine;

[RequireComponent(typeof(EntityLink))]
public class MotorbikeVisuals : MonoBehaviour
{
    public Transform RootTransform;
    public AnimationCurve WheelieCurve;
    public float WheelieRate = 2.0f;
    public float WheelieAngleMultiplier = 30.0f;
    public float WheelieRecoverMultiplier = 2.0f;
    public float MaxLeanAngle = 30.0f;
    public float LeanRate = 0.7f;
    public float LeanRecoverMultiplier = 2.0f;
    public float LeanAngleThreshold = 0.1f;

    private CStatSpeed mCachedSpeedStat;
    private Vector3 mLastDirection;
    private float mTargetLeanAngle;
    private float mCurrentLeanAngle;
    private float mTargetWheelieAngle;
    private float mCurrentWheelieAngle;
    private float mLastExtraSpeedFraction;
    private float mLastExtraSpeedDelta;
    
    private void Awake()
    {
        // Without a root nothing can be tilted, so the component removes itself.
        if(RootTransform == null)
        {
            CLog.Warn("no RootTransform on MotorbikeVisuals component, destroying self");
            Destroy(this);
            return;
        }
        mLastDirection = RootTransform.forward;
    }
    private void OnEntityLinked(CEntity entity)
    {
        mCachedSpeedStat = entity.StatElement.GetStat<CStatSpeed>();
        mLastExtraSpeedFraction = (float)mCachedSpeedStat;
        mLastExtraSpeedDelta = 0;
    }
    private void Update()
    {
        if(mCachedSpeedStat != null)
        {
            // Example: base 10 and value 15 give a fraction of 0.5; a rise from 0.4 gives a delta
            // of 0.1.
            float extraSpeed = mCachedSpeedStat.Value - mCachedSpeedStat.BaseValue;
            float extraSpeedFraction = extraSpeed / mCachedSpeedStat.BaseValue;
            float extraSpeedDelta = extraSpeedFraction - mLastExtraSpeedFraction;
            
            // A wheelie needs the bonus to rise on two frames in a row; the curve maps the
            // fraction to a multiplier, negated so the front pitches up.
            if(extraSpeedDelta > 0 && mLastExtraSpeedDelta > 0)
            {
                mTargetWheelieAngle = WheelieCurve.Evaluate(extraSpeedFraction) * -WheelieAngleMultiplier;
                
            }
            else
            {
                mTargetWheelieAngle = 0;
                
            }
            mLastExtraSpeedFraction = extraSpeedFraction;
            mLastExtraSpeedDelta = extraSpeedDelta;
        }
        
        // Signed change in heading since last frame, measured about world up.
        float angleDiff = CUnityExtensions.AngleDegreesSigned(mLastDirection, RootTransform.forward, Vector3.up);
        
        
        float leanRate = LeanRate;

        float wheelieRate = WheelieRate;
        
        if(Mathf.Abs(angleDiff) > LeanAngleThreshold)
        {
            // Lean is all or nothing at MaxLeanAngle, with the sign opposite to the turn.
            mTargetLeanAngle = MaxLeanAngle * (angleDiff > 0 ? -1.0f : 1.0f);
            // With the default 30 this holds on every turn, so turning drops any wheelie and
            // speeds its recovery.
            if(Mathf.Abs(mTargetLeanAngle) > 1.5f)
            {
                mTargetWheelieAngle = 0;
                wheelieRate *= WheelieRecoverMultiplier;
            }
        }
        else
        {
            mTargetLeanAngle = 0;
            leanRate *= LeanRecoverMultiplier;
            
        }
        
        // The lerp factor is deltaTime times the rate, so a higher rate closes more of the gap
        // each frame.
        mCurrentLeanAngle = Mathf.LerpAngle(mCurrentLeanAngle, mTargetLeanAngle, SimTime.deltaTime * leanRate);
        mLastDirection = RootTransform.forward;
        
        mCurrentWheelieAngle = Mathf.LerpAngle(mCurrentWheelieAngle, mTargetWheelieAngle, SimTime.deltaTime * wheelieRate);
        
        RootTransform.localRotation = Quaternion.Euler(mCurrentWheelieAngle, 0, mCurrentLeanAngle);
    }
}
