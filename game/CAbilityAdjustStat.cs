using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adjusts stats of its targets (its owner when it has no target finders) by StatsToAdjust, each
/// applied by its operator, with AdjustFXPrefab shown on each target. The plain path changes the
/// stored values once as execution starts, and they stay changed (a speed boost, for example,
/// wears off as the vehicle turns). The safe multiply path instead scales the values' multipliers
/// while the ability executes and takes the change back when it ends.
/// </summary>
public class CAbilityAdjustStat : CAbility
{
    private List<CEntity> mAdjustedEntities = new List<CEntity>();

    public CAbilityAdjustStat(CAbilityAdjustStatProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
    }

    public CAbilityAdjustStatProto GetProto()
    {
        return mProto as CAbilityAdjustStatProto;
    }

    protected override void OnStartExecute()
    {
        if (mTargetFinders.Count == 0)
        {
            mAdjustedEntities.Add(OwnerEntity);
        }
        else
        {
            List<ISimTargetable> targets = GetTargets(false);
            for (int i = 0; i < targets.Count; ++i)
            {
                mAdjustedEntities.Add(targets[i] as CEntity);
            }
        }

        for (int i = 0; i < mAdjustedEntities.Count; ++i)
        {
            CEntity entity = mAdjustedEntities[i];
            for (int j = 0; j < GetProto().StatsToAdjust.Count; ++j)
            {
                CStatProto statProto = GetProto().StatsToAdjust[j];
                if (GetProto().SafeMultiplyAdjust)
                {
                    entity.StatElement.AddCalculateDelegate(statProto.GetType(), OnCalculateMultiplier);
                }
                else
                {
                    CStat stat = entity.StatElement.GetStatByProto(statProto.GetType());
                    if (stat != null)
                    {
                        stat.ApplyOtherStat(statProto.Create(null));
                    }
                }
            }

            if (!string.IsNullOrEmpty(GetProto().AdjustFXPrefab))
            {
                TrashMan.spawn(CResourceCache.Load(GetProto().AdjustFXPrefab) as GameObject, entity.GetPosition(), entity.GetRotation());
            }
        }

        base.OnStartExecute();
    }

    protected override void OnCleanup()
    {
        if (GetProto().SafeMultiplyAdjust)
        {
            for (int i = 0; i < mAdjustedEntities.Count; ++i)
            {
                for (int j = 0; j < GetProto().StatsToAdjust.Count; ++j)
                {
                    mAdjustedEntities[i].StatElement.RemoveCalculateDelegate(GetProto().StatsToAdjust[j].GetType(), OnCalculateMultiplier);
                }
            }
        }
        mAdjustedEntities.Clear();

        base.OnCleanup();
    }

    /// <summary>
    /// Add stats shift the multiplier and Multiply stats scale it; for example Multiply 0.5 halves
    /// a speed.
    /// </summary>
    private void OnCalculateMultiplier(Type statProtoType, ref float multiplier)
    {
        for (int i = 0; i < GetProto().StatsToAdjust.Count; ++i)
        {
            CStatProto statProto = GetProto().StatsToAdjust[i];
            if (statProto.GetType() != statProtoType)
            {
                continue;
            }

            switch (statProto.Operator)
            {
                case eStatApplyOperator.Add:
                    multiplier += statProto.BaseValue;
                    break;
                case eStatApplyOperator.Multiply:
                    multiplier *= statProto.BaseValue;
                    break;
            }
        }
    }
}
