/*
 * Chooses a tower's current target. After each late update in which no ability is executing, it
 * scans the game's sorted creep list and gives the tower's link the first creep of the tower's
 * target move type that lies within its range stat. If none qualifies, it clears the link's
 * target.
 */
using UnityEngine;
using InControl;


public class CTowerController : CEntityController {
  private CStatRange mCachedRangeStat;

  // prevent us from hitting flyers if towers are land-only units
  private eEntityMoveType mCachedTargetMoveType = eEntityMoveType.Land;

  public CTowerController(CEntity entity) : base(entity) {
    mCachedRangeStat = entity.StatElement.GetStat<CStatRange>();

    mCachedTargetMoveType = DetermineTargetMoveType(entity);
  }

  /// <summary>
  /// Uses the first entry of the first target finder, across abilities in order, that lists any
  /// move types; when none are listed the tower targets Land.
  /// </summary>
  private eEntityMoveType DetermineTargetMoveType(CEntity entity) {
    eEntityMoveType result = eEntityMoveType.Land;
    bool found = false;
    for (int i = 0; i < entity.AbilityElement.Abilities.Count; i++) {
      CAbilityProto proto = entity.AbilityElement.Abilities[i].GetProto();
      for (int j = 0; j < proto.TargetFinders.Count; j++) {
        if (proto.TargetFinders[j].ValidTargetMoveTypes.Count > 0) {
          result = proto.TargetFinders[j].ValidTargetMoveTypes[0];
          found = true;
          break;
        }
        else if (found) {
          break;
        }
      }

      if (found) {
        break;
      }
    }

    return result;
  }

  public override void OnLateUpdate() {
    if (!ControlTarget.AbilityElement.IsAnyAbilityInState(eAbilityState.Executing)) {
      UpdateCurrentTarget();
    }

    base.OnLateUpdate();
  }

  private void UpdateCurrentTarget() {
    TowerEntityLink towerLink = ControlTarget.ObjectLink as TowerEntityLink;
    if (towerLink == null) return;

    if (mCachedRangeStat == null) {
      return;
    }

    bool foundCurrentTarget = false;
    var sorted = CGame.Instance.SortedCreepTargets;
    for (int i = 0; i < sorted.Count; i++) {
      if (sorted[i].GetMoveType() != mCachedTargetMoveType) {
        continue;
      }

      // Squared distances are compared with the squared range: range 5 means within 25.
      if ((sorted[i].GetPosition() - ControlTarget.GetPosition()).sqrMagnitude < (float)mCachedRangeStat * (float)mCachedRangeStat) {
        // The first match in list order wins.
        towerLink.CurrentTarget = sorted[i];
        foundCurrentTarget = true;
        break;
      }
    }

    if (!foundCurrentTarget) {
      towerLink.CurrentTarget = null;
    }
  }
}
