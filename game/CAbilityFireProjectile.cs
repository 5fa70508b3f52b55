using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires one ProjectileName projectile from the owner's current launch point at the focus target
/// as execution starts. Direct shots lead a moving target; TargetGround shots are lobbed at 45
/// degrees onto the target's ground position (their projectile falls under gravity).
/// </summary>
public class CAbilityFireProjectile : CAbility
{
    public CAbilityFireProjectile(CAbilityFireProjectileProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
    }

    public CAbilityFireProjectileProto GetProto()
    {
        return mProto as CAbilityFireProjectileProto;
    }

    protected override void OnStartExecute()
    {
        base.OnStartExecute();

        List<ISimTargetable> targets = GetTargets(true);
        if (targets.Count == 0)
        {
            return;
        }
        ISimTargetable target = targets[0];

        CLaunchPointInfo launchPointInfo = OwnerEntity.GetCurrentLaunchPoint();
        Vector3 launchPos = launchPointInfo.LaunchOrigin.position;
        Vector3 targetPos = GetProto().TargetGround ? target.GetPosition() : target.GetImpactPoint();
        Vector3 launchDir = (targetPos - launchPos).normalized;

        Quaternion rotation = GetProto().UseLaunchRotation ? launchPointInfo.LaunchOrigin.rotation : Quaternion.LookRotation(launchDir);

        CProjectile projectile = CGame.Instance.SpawnEntity(GetProto().ProjectileName, launchPos, rotation) as CProjectile;
        projectile.SetTeamID(OwnerEntity.GetRootParent().TeamID);
        projectile.SetSource(OwnerEntity.GetRootParent());
        projectile.SetBaseCombat(mCombat);

        float speed = projectile.StatElement.GetStatValue<CStatSpeed>();
        if (GetProto().TargetGround)
        {
            Vector3 flatDir = launchDir;
            flatDir.y = 0f;
            Vector3 lobDir = (flatDir.normalized + Vector3.up).normalized;
            projectile.SetVelocity(CUtility.CalculateParabolicLaunchVelocity(launchPos, targetPos, lobDir));
        }
        else
        {
            // Leads the target along its heading; keeps aiming straight at it when it cannot be
            // caught.
            CEntity targetEntity = target as CEntity;
            CUtility.CalculateInterceptDirection(launchPos, speed, targetPos, targetEntity.GetForwardVector(),
                targetEntity.StatElement.GetStatValue<CStatSpeed>(), ref launchDir);
            projectile.SetVelocity(launchDir * speed);
        }

        if (!string.IsNullOrEmpty(GetProto().LaunchPrefabName))
        {
            TrashMan.spawn(CResourceCache.Load(GetProto().LaunchPrefabName) as GameObject, launchPos, launchPointInfo.LaunchOrigin.rotation);
        }

        OwnerEntity.ObjectLink.OnLaunched(launchPointInfo);
        OwnerEntity.CycleLaunchPoint();
    }
}
