/*
 * Sends the owner after the first target, holds every target for 1.2 seconds while beams play,
 * then stuns or debuffs each one and flies the owner off. The controller callback FollowResult
 * drives the stages: it hacks on arrival while Pursuing, finishes on arrival while Leaving, and
 * cancels on arrival while Returning. OnExecute polls for the end of the hack. mHackStage tells
 * the shared callback which move just ended, so each stage is set before its move is requested.
 * OnEndExecute kills the owner only after a completed, uncanceled leave.
 */
using System.Collections.Generic;

using UnityEngine;

public class CAbilityHackCreep : CAbility
{
    /// <summary>
    /// Start position of the owner, used as the destination when the pursuit or the hack fails.
    /// </summary>
    private Vector3 mOriginalPosition;
    /// <summary>
    /// The three result protos are looked up by name once per instance; CompleteHack picks one per
    /// target by move type, then by boss flag.
    /// </summary>
    private CAbilityProto mHackedDebuffAbilityProto;
    private CAbilityProto mHackedBossStunAbilityProto;
    private CAbilityProto mHackedAerialStunAbilityProto;
    /// <summary>
    /// Beams and in-progress effects spawned by StartHacking; DestroyEffectObjects despawns them
    /// and empties the list.
    /// </summary>
    private List<GameObject> mEffectObjects = new List<GameObject>();
    /// <summary>
    /// SimTime at which OnExecute completes the hack; Reset sets it to infinity so no hack
    /// completes before StartHacking sets a real time.
    /// </summary>
    private float mHackEndTime;
    private eHackStage mHackStage;
    private GameObject mHackingBeamPrefab;
    private GameObject mHackingInProgressEffectPrefab;

    public CAbilityHackCreep(CAbilityHackCreepProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
        mHackedDebuffAbilityProto = CGame.GameDB.GetProto<CAbilityProto>("HackedDebuff");
        mHackedBossStunAbilityProto = CGame.GameDB.GetProto<CAbilityProto>("HackedBossStun");
        mHackedAerialStunAbilityProto = CGame.GameDB.GetProto<CAbilityProto>("HackedAerialStun");
        mHackingBeamPrefab = CResourceCache.Load("Prefabs/FX/FX hacking beam") as GameObject;
        mHackingInProgressEffectPrefab = CResourceCache.Load("Prefabs/FX/FX being hacked") as GameObject;
    }

    public CAbilityHackCreepProto GetProto()
    {
        return mProto as CAbilityHackCreepProto;
    }

    protected override void OnStartExecute()
    {
        // Fills mTargets, which the later stages reuse.
        GetTargets(false);

        // Nothing to hack.
        if (mTargets.Count == 0)
        {
            Finish();
            return;
        }

        // Despawns any effects left from an earlier run before new ones are spawned.
        DestroyEffectObjects();

        mOriginalPosition = OwnerEntity.GetPosition();

        mHackEndTime = 0.0f;

        mHackStage = eHackStage.Pursuing;

        // Only the first target is followed, but every target in mTargets is hacked later.
        CEntity hackTarget = mTargets[0] as CEntity;
        // The flag is cleared again in StartHacking, only for targets still in the list at that
        // point, or when the pursuit fails.
        hackTarget.SetFlag(eEntityFlag.TargetedForHacking, true);
        // Follows at 4 units above the target; FollowResult also receives the results of both
        // later MoveTo calls.
        OwnerEntity.Controller.FollowEntity(hackTarget, Vector3.up * 4.0f, FollowResult);

        base.OnStartExecute();
    }

    protected override void OnExecute()
    {
        // Example: StartHacking at time 10.0 sets the end to 11.2, so the first tick at or after
        // 11.2 completes the hack; CompleteHack moves the stage to Leaving, so this runs once.
        if (mHackStage == eHackStage.Hacking && SimTime.time >= mHackEndTime)
        {
            CompleteHack();
        }

        base.OnExecute();
    }

    private void FollowResult(bool reachedTarget)
    {
        if (reachedTarget)
        {
            if (mHackStage == eHackStage.Pursuing)
            {
                StartHacking();
            }
            else if (mHackStage == eHackStage.Leaving)
            {
                Finish();
            }
            else if (mHackStage == eHackStage.Returning)
            {
                Cancel();
            }
        }
        // Pursuit failed.
        else if (mHackStage == eHackStage.Pursuing || mHackStage == eHackStage.Hacking)
        {
            // The mark set for the pursuit, or the protection StartHacking gave, is lifted again.
            if (mHackStage == eHackStage.Pursuing)
            {
                (mTargets[0] as CEntity).SetFlag(eEntityFlag.TargetedForHacking, false);
            }
            else
            {
                // Clears the protection on every live non-boss target; bosses never received it.
                for (int i = 0; i < mTargets.Count; ++i)
                {
                    CEntity targetEntity = mTargets[i] as CEntity;
                    if (targetEntity != null && !targetEntity.Dead && !targetEntity.IsFlagSet(eEntityFlag.Boss))
                    {
                        targetEntity.SetFlag(eEntityFlag.Immortal, false);
                        targetEntity.SetFlag(eEntityFlag.Untargetable, false);
                    }
                }
            }

            // Set before MoveTo so this move's callback takes the Returning branch and cancels the
            // ability.
            mHackStage = eHackStage.Returning;

            DestroyEffectObjects();

            OwnerEntity.Controller.MoveTo(mOriginalPosition, FollowResult);
        }
    }

    private void StartHacking()
    {
        mHackStage = eHackStage.Hacking;

        mHackEndTime = SimTime.time + 1.2f;

        for (int i = 0; i < mTargets.Count; ++i)
        {
            CEntity targetEntity = mTargets[i] as CEntity;

            if (targetEntity == null)
            {
                continue;
            }

            // The mark is cleared for every non-null target, including ones that then fail
            // CanBeHacked.
            targetEntity.SetFlag(eEntityFlag.TargetedForHacking, false);

            // Targets that fail this get no protection or effects but stay in mTargets, so
            // CompleteHack still applies a result to them if they are alive.
            if (!targetEntity.CanBeHacked())
            {
                continue;
            }

            // Non-boss targets are protected while being hacked.
            if (!targetEntity.IsFlagSet(eEntityFlag.Boss))
            {
                targetEntity.SetFlag(eEntityFlag.Immortal, true);
                targetEntity.SetFlag(eEntityFlag.Untargetable, true);
            }

            // Parented to the owner so the beam moves with it; its end point tracks the target's
            // transform.
            GameObject beamEffectObject = TrashMan.spawn(mHackingBeamPrefab, OwnerEntity.GetPosition(), Quaternion.identity);
            beamEffectObject.transform.parent = OwnerEntity.GetGameObject().transform;
            BeamFX beamFX = beamEffectObject.GetComponent<BeamFX>();
            beamFX.EndPointTransform = targetEntity.GetGameObject().transform;
            mEffectObjects.Add(beamEffectObject);

            GameObject effectObject = TrashMan.spawn(mHackingInProgressEffectPrefab, targetEntity.GetPosition(), Quaternion.identity);
            effectObject.transform.parent = targetEntity.GetGameObject().transform;
            mEffectObjects.Add(effectObject);
        }
    }

    private void CompleteHack()
    {
        for (int i = 0; i < mTargets.Count; ++i)
        {
            CEntity targetEntity = mTargets[i] as CEntity;

            // Dead or invalid.
            if (targetEntity == null || targetEntity.Dead)
            {
                continue;
            }

            // Only non-boss targets were protected while being hacked.
            if (!targetEntity.IsFlagSet(eEntityFlag.Boss))
            {
                targetEntity.SetFlag(eEntityFlag.Immortal, false);
                targetEntity.SetFlag(eEntityFlag.Untargetable, false);
            }

            CAbility hackDebuff;

            // The air check comes first, so an airborne boss gets the aerial stun, not the boss
            // stun.
            if (targetEntity.GetMoveType() == eEntityMoveType.Air)
            {
                hackDebuff = mHackedAerialStunAbilityProto.Create(targetEntity.AbilityElement);
            }
            else if (targetEntity.IsFlagSet(eEntityFlag.Boss))
            {
                hackDebuff = mHackedBossStunAbilityProto.Create(targetEntity.AbilityElement);
            }
            else
            {
                hackDebuff = mHackedDebuffAbilityProto.Create(targetEntity.AbilityElement);
            }

            hackDebuff.SourceCombat = mCombat;
            hackDebuff.Activate();
        }

        DestroyEffectObjects();

        // Set before MoveTo so arrival reaches the Leaving branch and calls Finish.
        mHackStage = eHackStage.Leaving;

        // Example: an owner at (0, 5, 0) facing +z flies to (0, 25, 10), that is 20 up and 10
        // forward.
        OwnerEntity.Controller.MoveTo(OwnerEntity.GetPosition() + Vector3.up * 20.0f + OwnerEntity.GetForwardVector() * 10.0f, FollowResult);
    }

    protected override void OnEndExecute()
    {
        if (mHackStage == eHackStage.Leaving && !mCanceled)
        {
            OwnerEntity.Die();
        }

        base.OnEndExecute();
    }

    protected override void Reset()
    {
        mHackEndTime = float.PositiveInfinity;

        mHackStage = eHackStage.Pursuing;

        base.Reset();
    }

    public override void Cancel()
    {
        DestroyEffectObjects();

        // The player is told the drone returned only when the ability was running.
        if (IsRunning)
        {
            CGame.Instance.Player.DroneReturned();
        }

        base.Cancel();
    }

    private void DestroyEffectObjects()
    {
        for (int i = 0; i < mEffectObjects.Count; ++i)
        {
            TrashMan.despawn(mEffectObjects[i]);
        }

        mEffectObjects.Clear();
    }
}

[System.Serializable]
public class CAbilityHackCreepProto : CAbilityProto
{
    public CAbilityHackCreepProto()
        : base()
    {
    }

    public string StunFXPrefab
    {
        get;
        set;
    }

    public override CAbility Create(CAbilityElement ownerElement) { return new CAbilityHackCreep(this, ownerElement); }
}
