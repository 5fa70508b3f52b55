using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Damages its targets and throws them away from its owner as execution starts: each flies off at
/// ThrowAngle degrees above the ground with speed ThrowStrength. Targets already in the air are
/// thrown only with ThrowAirborneTargets.
/// </summary>
public class CAbilityThrow : CAbility
{
    public CAbilityThrow(CAbilityThrowProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
    }

    public CAbilityThrowProto GetProto()
    {
        return mProto as CAbilityThrowProto;
    }

    protected override void OnStartExecute()
    {
        base.OnStartExecute();

        float angle = GetProto().ThrowAngle * Mathf.Deg2Rad;
        List<ISimTargetable> targets = GetTargets(false);
        for (int i = 0; i < targets.Count; ++i)
        {
            CEntity targetEntity = targets[i] as CEntity;
            if (targetEntity == null || !targetEntity.CanThrow())
            {
                continue;
            }

            mCombat.Apply(targetEntity);

            // Straight up when the target stands on the owner.
            Vector3 away = targetEntity.GetPosition() - OwnerEntity.GetPosition();
            away.y = 0f;
            away.Normalize();
            Vector3 throwVel = (away * Mathf.Cos(angle) + Vector3.up * Mathf.Sin(angle)) * GetProto().ThrowStrength;
            if (away == Vector3.zero)
            {
                throwVel = Vector3.up * GetProto().ThrowStrength;
            }

            targetEntity.Throw(throwVel, GetProto().ThrowAirborneTargets);
        }
    }
}
