using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// XML definition of how an ability finds its targets. A finder either takes its targeter's
/// current targets (a tower's picked target, a drone's assigned vehicle) or searches the living
/// creeps within Radius of the targeter (its range when Radius is 0), of another team or, with
/// Allies, of its own team. The targeter's own entity counts only with IncludeSelf. An empty
/// ValidTargetMoveTypes allows every move type. Focus finders give the one target an ability aims
/// at; the others the targets it affects.
/// </summary>
[Serializable]
public class CTargetFinderProto
{
    public CTargetFinderProto()
    {
        ValidTargetMoveTypes = new List<eEntityMoveType>();
    }

    public bool Focus { get; set; }
    public bool CurrentTargets { get; set; }
    public float Radius { get; set; }
    public bool Allies { get; set; }
    public bool IncludeSelf { get; set; }

    [XmlArrayItem("MoveType")]
    public List<eEntityMoveType> ValidTargetMoveTypes { get; set; }

    public virtual CTargetFinder Create(ISimTargeter targeter)
    {
        return new CTargetFinder(this, targeter);
    }
}

/// <summary>
/// Runs a CTargetFinderProto for one targeter.
/// </summary>
public class CTargetFinder
{
    public CTargetFinder(CTargetFinderProto proto, ISimTargeter targeter)
    {
        Proto = proto;
        mTargeter = targeter;
    }

    public CTargetFinderProto Proto { get; protected set; }

    /// <summary>
    /// Appends the valid targets to the list; area searches add them leading creep first.
    /// </summary>
    public void AddTargets(ref List<ISimTargetable> targets)
    {
        if (Proto.CurrentTargets)
        {
            mCurrentTargets.Clear();
            mTargeter.AddCurrentTargets(ref mCurrentTargets);
            for (int i = 0; i < mCurrentTargets.Count; ++i)
            {
                CEntity entity = mCurrentTargets[i] as CEntity;
                if (IsValidTarget(entity))
                {
                    targets.Add(entity);
                }
            }
            return;
        }

        float radius = Proto.Radius > 0f ? Proto.Radius : mTargeter.GetRange();
        List<CEntity> creeps = CGame.Instance.SortedCreepTargets;
        for (int i = 0; i < creeps.Count; ++i)
        {
            if (IsValidTarget(creeps[i]) && (creeps[i].GetPosition() - mTargeter.GetPosition()).sqrMagnitude <= radius * radius)
            {
                targets.Add(creeps[i]);
            }
        }
    }

    bool IsValidTarget(CEntity entity)
    {
        if (entity == null || !entity.CanBeTargetedBy(mTargeter))
        {
            return false;
        }

        if (Proto.ValidTargetMoveTypes.Count > 0 && !Proto.ValidTargetMoveTypes.Contains(entity.GetMoveType()))
        {
            return false;
        }

        if (entity == mTargeter.GetOwner())
        {
            return Proto.IncludeSelf;
        }

        return (entity.GetTeamID() == mTargeter.GetTeamID()) == Proto.Allies;
    }

    ISimTargeter mTargeter;
    List<ISimTargetable> mCurrentTargets = new List<ISimTargetable>();
}
