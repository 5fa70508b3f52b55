/*
 * Keeps a hovering owner drifting around its start point. OnExecute picks new random targets for
 * position and heading when their recalc times pass and starts HOTween tweens on TweenedPosition
 * and TweenedRotation. OnFixedUpdate writes those tweened values onto the owner, adding a vertical
 * sine bob. While the owner's Selectable is selected, the heading turns toward the primary camera
 * at most once every 20 seconds, with a tenfold faster tween and a sound. OnEndExecute kills both
 * tweens.
 */
using Holoville.HOTween;
using UnityEngine;

public class CAbilityMoveIdleHover : CAbility
{
    private float mAmplitude;
    private float mFrequency;
    private Vector3 mStartingPosition;
    private Quaternion mStartingRotation;
    private Vector3 mTargetPosition;
    /// <summary>
    /// Starts at zero, so the first execute tick picks a position target at once;
    /// mRotationRecalcTime and mNextLookAtPlayerTime work the same way.
    /// </summary>
    private float mPositionRecalcTime;
    private Tweener mPositionTweener;
    private float mSineWeight;
    private Quaternion mTargetRotation;
    private float mRotationRecalcTime;
    private Tweener mRotationTweener;

    private bool mPlayerLookingAtOwner;
    private bool mLookingAtPlayer;
    private float mNextLookAtPlayerTime;

    public CAbilityMoveIdleHover(CAbilityMoveIdleHoverProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
        // Each instance gets its own bob height and speed.
        mAmplitude = Random.Range(0.1f, 0.15f);
        mFrequency = Random.Range(0.3f, 0.5f);
    }

    // These are used for tween targets.
    public Vector3 TweenedPosition
    {
        get;
        set;
    }

    public Quaternion TweenedRotation
    {
        get;
        set;
    }

    public CAbilityMoveIdleHoverProto GetProto()
    {
        return mProto as CAbilityMoveIdleHoverProto;
    }

    protected override void OnStartExecute()
    {
        mStartingPosition = OwnerEntity.GetPosition();
        TweenedPosition = mStartingPosition;
        mStartingRotation = OwnerEntity.GetRotation();
        TweenedRotation = mStartingRotation;
        mSineWeight = 0.0f;

        base.OnStartExecute();
    }

    protected override void OnExecute()
    {
        if (SimTime.time >= mPositionRecalcTime)
        {
            CalcNewTargetPosition();

            if (mPositionTweener != null)
            {
                HOTween.Kill(mPositionTweener);
            }

            // The tween lasts until the next recalc; example: at time 10 with a recalc at 13.5 it
            // runs 3.5 seconds.
            mPositionTweener = HOTween.To(this, mPositionRecalcTime - SimTime.time, "TweenedPosition", mTargetPosition, false, EaseType.EaseInOutCubic, 0.0f);
        }

        bool playerLookingAtOwner = false;
        Selectable selectable = OwnerEntity.ObjectLink.SelectableComponent;

        if (selectable != null && selectable.Selected)
        {
            playerLookingAtOwner = true;
        }

        mPlayerLookingAtOwner = playerLookingAtOwner;
        bool lookAtPlayerTimeNow = playerLookingAtOwner && SimTime.time >= mNextLookAtPlayerTime;

        if (SimTime.time >= mRotationRecalcTime || lookAtPlayerTimeNow)
        {
            CalcNewTargetRotation();

            if (mRotationTweener != null)
            {
                HOTween.Kill(mRotationTweener);
            }

            // CalcNewTargetRotation just set the recalc 4 to 8 seconds ahead; a look at the player
            // shortens, say, 6 seconds to 0.6.
            float duration = mRotationRecalcTime - SimTime.time;
            
            if (lookAtPlayerTimeNow)
            {
                duration /= 10.0f;
            }

            mRotationTweener = HOTween.To(this, duration, "TweenedRotation", mTargetRotation, false, EaseType.EaseInOutQuad, 0.0f);
        }

        base.OnExecute();
    }

    public override void OnFixedUpdate()
    {
        if (State == eAbilityState.Executing)
        {
            // The weight rises from 0 to 1 over one second of fixed steps, so the bob fades in
            // rather than jumping.
            mSineWeight = Mathf.Clamp01(mSineWeight + SimTime.deltaFixedTime);
            float sine = mSineWeight * mAmplitude * Mathf.Sin(SimTime.time * mFrequency);
            OwnerEntity.SetPosition(TweenedPosition + Vector3.up * sine);
            OwnerEntity.SetRotation(TweenedRotation);
        }

        base.OnFixedUpdate();
    }

    private void CalcNewTargetPosition()
    {
        // The offset is up to 0.9 from the start, and the blend keeps 70 percent of it, so the
        // target lies at most 0.63 from the start.
        mTargetPosition = mStartingPosition + 0.9f * Random.insideUnitSphere;
        mTargetPosition = mStartingPosition * 0.3f + mTargetPosition * 0.7f;
        mPositionRecalcTime = SimTime.time + Random.Range(1.0f, 6.0f);
    }

    private void CalcNewTargetRotation()
    {
        // Look at the player occasionally.
        if (mPlayerLookingAtOwner && SimTime.time >= mNextLookAtPlayerTime)
        {
            mTargetRotation = Quaternion.LookRotation(CameraManager.Instance.GetCameraTransform(eCameraType.Primary).position - OwnerEntity.GetPosition());
            mNextLookAtPlayerTime = SimTime.time + 20.0f;
            MasterAudio.PlaySound3DAtTransformAndForget("drone look at player", OwnerEntity.GetGameObject().transform);
        }
        else
        {
            // A random horizontal direction of unit length, tilted by up to 0.3 up or down.
            Vector2 rand = Random.insideUnitCircle;
            rand.Normalize();

            Vector3 randomDirection = new Vector3(rand.x, Random.Range(-0.3f, 0.3f), rand.y);
            mTargetRotation = Quaternion.LookRotation(randomDirection);
        }

        mRotationRecalcTime = SimTime.time + Random.Range(4.0f, 8.0f);
    }

    protected override void OnEndExecute()
    {
        HOTween.Kill(mPositionTweener);
        HOTween.Kill(mRotationTweener);
        
        base.OnEndExecute();
    }
}

[System.Serializable]
public class CAbilityMoveIdleHoverProto : CAbilityProto
{
    public CAbilityMoveIdleHoverProto()
        : base()
    {
    }

    public override CAbility Create(CAbilityElement ownerElement) { return new CAbilityMoveIdleHover(this, ownerElement); }
}
