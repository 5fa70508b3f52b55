using System;
using UnityEngine;

/// <summary>
/// XML definition of a projectile: a CEntityProto whose hit damages everything of another team
/// within ImpactRadius (only what it hit when the radius is 0), and which falls under gravity when
/// UseGravity is set.
/// </summary>
[Serializable]
public class CProjectileProto : CEntityProto
{
    public float ImpactRadius { get; set; }
    public bool UseGravity { get; set; }
}

/// <summary>
/// A fired projectile: it moves by its rigidbody and, on its first hit of the ground or of an
/// entity of another team, applies the combat of the ability that fired it and dies. Its Projectile
/// component reports the hits.
/// </summary>
public class CProjectile : CEntity
{
    public CProjectile(CProjectileProto proto)
        : base(proto)
    {
    }

    public new CProjectileProto GetProto()
    {
        return mProto as CProjectileProto;
    }

    public override void OnSpawned()
    {
        mObjectLink.GetComponent<Rigidbody>().useGravity = GetProto().UseGravity;

        base.OnSpawned();
    }

    /// <summary>
    /// The entity the projectile fights for; it is never hit by its own projectile.
    /// </summary>
    public void SetSource(CEntity source)
    {
        mSource = source;
    }

    /// <summary>
    /// The combat applied on impact, set up by the firing ability.
    /// </summary>
    public void SetBaseCombat(CCombat combat)
    {
        mBaseCombat = combat;
    }

    public void SetVelocity(Vector3 velocity)
    {
        mObjectLink.GetComponent<Rigidbody>().velocity = velocity;
    }

    public void SetAngularVelocity(Vector3 angularVelocity)
    {
        mObjectLink.GetComponent<Rigidbody>().angularVelocity = angularVelocity;
    }

    /// <summary>
    /// Returns whether the hit was taken; a projectile that is already dead takes none.
    /// </summary>
    public bool OnCollidedWithGround()
    {
        if (Dead)
        {
            return false;
        }

        Impact(null);
        return true;
    }

    /// <summary>
    /// Hits of its source, its own team, other projectiles and entities that cannot be targeted are
    /// passed through.
    /// </summary>
    public bool OnCollidedWithEntity(CEntity entity)
    {
        if (Dead || entity == null || entity == mSource || entity is CProjectile ||
            entity.GetTeamID() == GetTeamID() || !entity.CanBeTargeted())
        {
            return false;
        }

        Impact(entity);
        return true;
    }

    void Impact(CEntity hitEntity)
    {
        if (mBaseCombat != null)
        {
            if (GetProto().ImpactRadius > 0f)
            {
                float radiusSquared = GetProto().ImpactRadius * GetProto().ImpactRadius;
                var targets = CGame.Instance.SortedCreepTargets;
                for (int i = 0; i < targets.Count; ++i)
                {
                    if (targets[i].GetTeamID() != GetTeamID() &&
                        (targets[i].GetPosition() - GetPosition()).sqrMagnitude <= radiusSquared)
                    {
                        mBaseCombat.Apply(targets[i]);
                    }
                }
            }
            else if (hitEntity != null)
            {
                mBaseCombat.Apply(hitEntity);
            }
        }

        Die();
    }

    CEntity mSource;
    CCombat mBaseCombat;
}
