using UnityEngine;

/// <summary>
/// Makes a hacked creep head back toward its spawner in the center lane, enlarged and slowed,
/// throwing and applying its combat to nearby grounded targets on every execute tick.
/// OnStartExecute installs the lane, goal, scale and speed changes and stores the controller and
/// original lane; OnCleanup reverts them from that stored state, so it relies on OnStartExecute
/// having run.
/// </summary>
public class CAbilityHackedDebuff : CAbility
{
    private CCreepController mOwnerController;
    private eRoadLane mOriginalLane;
    private CTargetFinder mThrowTargetFinder;

    public CAbilityHackedDebuff(CAbilityHackedDebuffProto proto, CAbilityElement ownerElement): base(proto, ownerElement)
    {
        // The throw target finder is built once per instance from the proto and bound to the
        // owner.
        mThrowTargetFinder = GetProto().ThrowTargetFinder.Create(OwnerEntity);
    }

    public CAbilityHackedDebuffProto GetProto()
    {
        return mProto as CAbilityHackedDebuffProto;
    }

    protected override void OnStartExecute()
    {
        // The cast expects the owner to be driven by a CCreepController.
        mOwnerController = OwnerEntity.Controller as CCreepController;
        mOwnerController.OverrideTurningDeceleration = true;
        mOwnerController.OverrideGoalPosition(mOwnerController.OriginalSpawner.transform.position);
        mOriginalLane = mOwnerController.Lane;
        mOwnerController.SetLane(eRoadLane.Center);

        OwnerEntity.ObjectLink.transform.localScale = Vector3.one * GetProto().HackedVisualScaleMultiplier;
        // The speed stat, if present, is reset before the slowing delegate is registered.
        CStatSpeed speedStat = OwnerEntity.StatElement.GetStat<CStatSpeed>();

        if (speedStat != null)
        {
            speedStat.Reset();
        }

        OwnerEntity.StatElement.AddCalculateDelegate(typeof(CStatSpeedProto), OnCalculateSpeed);

        base.OnStartExecute();
    }

    protected override void OnExecute()
    {
        // Targets are found afresh each tick, so anything in range is thrown again on later ticks.
        mTargets.Clear();
        mThrowTargetFinder.AddTargets(ref mTargets);

        bool soundCreated = false;

        for (int i = 0; i < mTargets.Count; ++i)
        {
            CEntity targetEntity = mTargets[i] as CEntity;

            // Don't throw airborne entities.
            if (targetEntity.IsAirborne())
            {
                continue;
            }

            mCombat.Apply(targetEntity);
            targetEntity.Throw(Vector3.up * GetProto().ThrowStrength, false);
            soundCreated = true;
        }

        // One impact sound per tick, however many targets were thrown.
        if (soundCreated)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("vehicle impact vehicle", OwnerEntity.GetPosition());
        }

        base.OnExecute();
    }

    protected override void OnCleanup()
    {
        // Remove persistent effects.
        OwnerEntity.StatElement.RemoveCalculateDelegate(typeof(CStatSpeedProto), OnCalculateSpeed);
        OwnerEntity.ObjectLink.transform.localScale = Vector3.one;
        mOwnerController.OverrideTurningDeceleration = false;
        mOwnerController.SetLane(mOriginalLane);
        mOwnerController.ClearOverride();

        base.OnCleanup();
    }

    /// <summary>
    /// Example: with HackedSpeedMultiplier 0.5 an incoming multiplier of 1.0 becomes 0.5; other
    /// stat types pass through unchanged.
    /// </summary>
    private void OnCalculateSpeed(System.Type statProtoType, ref float multiplier)
    {
        if (statProtoType == typeof(CStatSpeedProto))
        {
            multiplier *= GetProto().HackedSpeedMultiplier;
        }
    }
}

[System.Serializable]
public class CAbilityHackedDebuffProto : CAbilityProto
{
    public CAbilityHackedDebuffProto()
        : base()
    {
    }

    public float HackedSpeedMultiplier
    {
        get;
        set;
    }

    public float HackedVisualScaleMultiplier
    {
        get;
        set;
    }

    public float ThrowStrength
    {
        get;
        set;
    }

    public CTargetFinderProto ThrowTargetFinder
    {
        get;
        set;
    }

    public override CAbility Create(CAbilityElement ownerElement) { return new CAbilityHackedDebuff(this, ownerElement); }
}
