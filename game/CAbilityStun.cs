/*
 * Keeps its targets stunned for the whole execution by answering their stun-status query with
 * true. OnStartExecute collects the targets, hooks OnStunStatus into each and attaches a stun
 * effect; OnCleanup unhooks the same entities and despawns the effects, so the stun ends with the
 * ability.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stuns its targets while it executes, with StunFXPrefab shown on each; stunned entities neither
/// move nor use active abilities. Without target finders it stuns its owner, as the stuns a hack
/// puts on a vehicle do.
/// </summary>
public class CAbilityStun : CAbility
{
    private List<CEntity> mStunnedEntities = new List<CEntity>();
    private List<GameObject> mEffectObjects = new List<GameObject>();

    public CAbilityStun(CAbilityStunProto proto, CAbilityElement ownerElement)
        : base(proto, ownerElement)
    {
    }

    public CAbilityStunProto GetProto()
    {
        return mProto as CAbilityStunProto;
    }

    protected override void OnStartExecute()
    {
        if (mTargetFinders.Count == 0)
        {
            mStunnedEntities.Add(OwnerEntity);
        }
        else
        {
            List<ISimTargetable> targets = GetTargets(false);
            for (int i = 0; i < targets.Count; ++i)
            {
                mStunnedEntities.Add(targets[i] as CEntity);
            }
        }

        GameObject stunPrefab = CResourceCache.Load(GetProto().StunFXPrefab) as GameObject;
        for (int i = 0; i < mStunnedEntities.Count; ++i)
        {
            CEntity entity = mStunnedEntities[i];
            // While this handler stays attached, every query of the entity's stun status comes
            // back true.
            entity.EntityStunStatusHandler += OnStunStatus;

            if (stunPrefab != null && entity.GetGameObject() != null)
            {
                GameObject effectObject = TrashMan.spawn(stunPrefab, entity.GetPosition(), Quaternion.identity);
                // Parented to the entity's object so the effect follows it as it moves.
                effectObject.transform.parent = entity.GetGameObject().transform;
                mEffectObjects.Add(effectObject);
            }
        }

        base.OnStartExecute();
    }

    protected override void OnCleanup()
    {
        for (int i = 0; i < mStunnedEntities.Count; ++i)
        {
            mStunnedEntities[i].EntityStunStatusHandler -= OnStunStatus;
        }
        // Emptied so that a later execution starts with no entities left over from this one.
        mStunnedEntities.Clear();

        for (int i = 0; i < mEffectObjects.Count; ++i)
        {
            TrashMan.despawn(mEffectObjects[i]);
        }
        mEffectObjects.Clear();

        base.OnCleanup();
    }

    private void OnStunStatus(ref bool stunned)
    {
        stunned = true;
    }
}
