/*
 * Runs a damaging beam on top of the base cast-then-execute cycle. Casting records one launch
 * point per shot, cycling the owner's launch points and spawning a cast effect at each. Execution
 * aims at the first focus target, spawns a beam at every recorded point, and damages whatever the
 * non-focus target finders return on a fixed interval. Aim is re-derived each update from the
 * averaged launch position, and the ability reports that position and aim as its own targeter
 * position and forward vector. Leaving execution spawns end effects at the beams, and cleanup
 * destroys them and forgets the launch points.
 */
using System.Collections.Generic;
using UnityEngine;

public class CAbilityFireBeam : CAbility {
    //----- Data
    private float mNextDamageTime;
    /// <summary>
    /// First focus target at execute start; the aim follows it for the whole run, even while damage
    /// goes to other targets.
    /// </summary>
    private ISimTargetable mInitialAimTarget;
    private List<GameObject> mBeamObjects = new List<GameObject>();
    private List<CLaunchPointInfo> mLaunchPoints = new List<CLaunchPointInfo>();

    /// <summary>
    /// Combat applications per target per tick, read from the shot-count stat only when casting
    /// starts.
    /// </summary>
    private int mNumShots = 1;
    private Vector3 mAimDirection = Vector3.forward;

    //----- Public Methods
    public CAbilityFireBeam(CAbilityProto proto, CAbilityElement ownerElement) : base(proto, ownerElement) { }
    /// <summary>
    /// Calls made through this class get the beam proto, or null if the proto is another type.
    /// </summary>
    public CAbilityFireBeamProto GetProto() { return mProto as CAbilityFireBeamProto; }

    //----- Private Helper Methods
    //-------------------------------------------------------------------------------
    // State Entry/Exit Methods
    //-------------------------------------------------------------------------------
    protected override void OnStartCast() {
        // The stat value is truncated, so 2.7 gives 2 shots and 2 launch points.
        mNumShots = (int)OwnerEntity.StatElement.GetStatValue<CStatNumShots>();

        for (int ii = 0; ii < mNumShots; ii++) {
            CLaunchPointInfo launchPointInfo = OwnerEntity.GetCurrentLaunchPoint();
            Transform launchPointTransform = launchPointInfo.LaunchOrigin;
            GameObject castEffectInstance = TrashMan.spawn(CResourceCache.Load(GetProto().CastPrefabName) as GameObject, launchPointTransform.position, launchPointTransform.rotation);
            castEffectInstance.transform.parent = launchPointInfo.LaunchOrigin;
            mLaunchPoints.Add(launchPointInfo);
            // Cycling gives each shot a different launch point; the recorded points set how many
            // beams execution spawns.
            OwnerEntity.CycleLaunchPoint();
        }

        base.OnStartCast();
    }

    private void UpdateAimDirection() {
        if (mInitialAimTarget == null || !mInitialAimTarget.CanBeTargeted()) {
            return;
        }
        Vector3 averagedLaunchPosition = ComputeAveragedLaunchPosition();
        Vector3 targetPosition = mInitialAimTarget.GetPosition();
        float launchHeightDelta = averagedLaunchPosition.y - OwnerEntity.GetPosition().y;
        // Raising the target by the launch height keeps the beam level: launch at y 3 over an
        // entity at y 0, with the target at y 0, aims flat.
        targetPosition.y += launchHeightDelta;
        mAimDirection = targetPosition - averagedLaunchPosition;
        mAimDirection.Normalize();
    }

    private Vector3 ComputeAveragedLaunchPosition() {
        Vector3 retVal = Vector3.zero;
        int numLive = 0;
        for (int iBeam = 0; iBeam < mLaunchPoints.Count; ++iBeam) {
            // A launch point destroyed since casting is left out; two live launch points at x 0
            // and x 4 average to x 2.
            if (mLaunchPoints[iBeam].LaunchOrigin != null) {
                retVal += mLaunchPoints[iBeam].LaunchOrigin.position;
                numLive++;
            }
        }
        // The entity position is the fallback when every launch point is gone or none were
        // recorded.
        return numLive > 0 ? retVal / numLive : OwnerEntity.GetPosition();
    }


    //-------------------------------------------------------------------------------
    protected override void OnStartExecute() {
        // Perform an initial target scan for purposes of orienting the beam.
        GetTargets(true);
        // Finishing here skips base.OnStartExecute, so this run sets no cooldown and plays no
        // begin or loop sound or effect.
        if (mTargets.Count == 0 || !mTargets[0].CanBeTargeted()) {
            Finish();
            return;
        }

        mInitialAimTarget = mTargets[0];

        UpdateAimDirection();

        // Setup the visuals.
        for (int ii = 0; ii < mLaunchPoints.Count; ii++) {
            CLaunchPointInfo launchPointInfo = mLaunchPoints[ii];
            Transform launchPointTransform = launchPointInfo.LaunchOrigin;

            // Check if we got destroyed (an alternate code path could have destroyed our launchpoints).
            if (launchPointTransform == null) {
                launchPointInfo = OwnerEntity.GetCurrentLaunchPoint();
                launchPointTransform = launchPointInfo.LaunchOrigin;
                OwnerEntity.CycleLaunchPoint();
            }

            GameObject beamObject = TrashMan.spawn(CResourceCache.Load(GetProto().BeamPrefabName) as GameObject, launchPointTransform.position, Quaternion.LookRotation(mAimDirection));
            beamObject.transform.parent = launchPointTransform;
            mBeamObjects.Add(beamObject);

            OwnerEntity.ObjectLink.OnLaunched(launchPointInfo);

            beamObject.BroadcastMessage("SetUpgradeLevel", OwnerEntity.GetUpgradeLevel(), SendMessageOptions.DontRequireReceiver);
        }

        mNextDamageTime = Time.time;

        base.OnStartExecute();
    }

    //-------------------------------------------------------------------------------
    protected override void OnExecute() {
        // The base call may finish and clean up first; then there is nothing left to damage with.
        base.OnExecute();
        if (State != eAbilityState.Executing) {
            return;
        }

        UpdateAimDirection();

        // Do damage until the current mNextDamageTime is in the future.
        // Handles being on a slow framerate which could cause us to potentially miss a damage window.
        while (Time.time >= mNextDamageTime) {
            // Each call advances mNextDamageTime; due at 0 with interval 0.25 and Time.time 0.6,
            // ticks run for 0, 0.25 and 0.5, leaving the next at 0.75.
            DamageAllTargets();
        }
    }

    //-------------------------------------------------------------------------------
    protected override void OnEndExecute() {
        // This runs before OnCleanup in the move to Idle, so the beam objects still exist to place
        // end effects at.
        for (int ii = 0; ii < mBeamObjects.Count; ii++) {
            if (mBeamObjects[ii] != null) {
                TrashMan.spawn(CResourceCache.Load(GetProto().EndPrefabName) as GameObject, mBeamObjects[ii].transform.position, mBeamObjects[ii].transform.rotation);
            }
        }

        base.OnEndExecute();
    }

    //-------------------------------------------------------------------------------
    protected bool DamageAllTargets() {
        // Find our targets.
        GetTargets(false);

        // Attack each target.
        bool bAttackLanded = false;
        for (int iTarget = 0; iTarget < mTargets.Count; iTarget++) {
            ISimTargetable target = mTargets[iTarget];

            // Null, untargetable and non-combat targets are skipped; each valid one receives the
            // combat mNumShots times, and the result is true once any does.
            if (target == null || !target.CanBeTargeted()) {
                continue;
            }

            ICombatParticipant targetCombatParticipant = target as ICombatParticipant;
            if (targetCombatParticipant == null) {
                continue;
            }

            for (int ii = 0; ii < mNumShots; ++ii) {
                mCombat.Apply(targetCombatParticipant);
            }

            bAttackLanded = true;
        }

        mNextDamageTime += GetProto().DamageInterval;
        return bAttackLanded;
    }

    //-------------------------------------------------------------------------------
    protected override void OnCleanup() {
        // Clearing both lists lets the next cast record fresh launch points.
        for (int i = 0; i < mBeamObjects.Count; ++i) {
            UnityEngine.Object.Destroy(mBeamObjects[i]);
        }

        mBeamObjects.Clear();
        mLaunchPoints.Clear();
        base.OnCleanup();
    }

    //-------------------------------------------------------------------------------
    // ISimTargeter
    public override Vector3 GetPosition() {
        // Anything querying this ability as ISimTargeter sees the averaged beam origin while
        // launch points are recorded, and the aim direction as forward.
        if (mLaunchPoints.Count > 0) {
            return ComputeAveragedLaunchPosition();
        }
        return OwnerEntity.GetPosition();
    }

    public override Vector3 GetForwardVector() {
        return mAimDirection;
    }
}
