/*
 * Runs an aimed strike power. Each frame, once the reload time has passed, it sphere-casts from
 * the primary camera and picks the selectable unit closest to the centre of the view. It puts a
 * lock-on reticle on that unit, and on a fire press it triggers an explosion ability on the locked
 * entity. The inherited mTargets list counts the shots fired, and the power calls Finish once that
 * count reaches MaxShots. mCurrentTarget and mReticleObject are shared by locking, firing and
 * cleanup. The HUD points at this power from OnStartExecute until OnCleanup.
 */
using UnityEngine;
using Holoville.HOTween;

public class CAbilityVRPowerBombard : CAbilityVRPower {
    GameObject                  mReticlePrefab;
    GameObject                  mReticleObject;
    /// <summary>
    /// Reused by every SearchForTarget call, which rewrites only its origin and direction.
    /// </summary>
    Ray                         mCachedRay = new Ray();

    /// <summary>
    /// Sim time after which searching and firing resume. It starts at 0, so the first frame can
    /// already target, and FireAtTarget pushes it forward by ReloadDuration.
    /// </summary>
    float mNextTargetTime;
    ISimTargetable mCurrentTarget;
    LayerMask mSelectableLayerMask;

    public CAbilityVRPowerBombard(CAbilityVRPowerProto proto, CAbilityElement ownerElement) : base(proto, ownerElement) {
        mReticlePrefab = CResourceCache.Load("Prefabs/FX/FX bombard reticle") as GameObject;
        
        // Mask with only the bit for the "Selectable" layer set, so the sphere cast ignores
        // colliders on every other layer.
        mSelectableLayerMask    = (1 << LayerMask.NameToLayer("Selectable"));
    }
    
    public CAbilityVRPowerBombardProto GetProto() {
        return mProto as CAbilityVRPowerBombardProto;
    }

    /// <summary>
    /// Destroys the reticle at once instead of using the shrink tween in DestroyReticle, then
    /// unbinds the HUD before base cleanup.
    /// </summary>
    protected override void OnCleanup() {
        if (mReticleObject != null) {
            Object.Destroy(mReticleObject);
        }
        mCurrentTarget = null;

        UIVRPowerBombardHUD.SetRunningVRPower(null);

        base.OnCleanup();
    }

    protected override void OnStartExecute() {
        // Clearing the list restarts the shot count, so MaxShots applies to this run only.
        mTargets.Clear();

        UIVRPowerBombardHUD.SetRunningVRPower(this);

        base.OnStartExecute();
    }

    protected override void OnExecute() {
        // With MaxShots 3, the frame after the third successful FireAtTarget ends the power.
        if (mTargets.Count >= GetProto().MaxShots) {
            Finish();
            return;
        }

        // Strict less-than: during reload nothing is searched, locked or read from input.
        if ((mNextTargetTime < SimTime.time)) {
            ISimTargetable target = SearchForTarget();
            // If nothing is found, the existing lock stays, so a fire press still goes to the last
            // locked target.
            if (target != null) {
                LockOnToTarget(target);
            }

            if (mCurrentTarget != null) {
                // WasPressed and GetKeyDown are true only on the frame of the press, so holding a
                // button fires once.
                bool pressedFire = InControl.InputManager.ActiveDevice.Action1.WasPressed ||
                                   InControl.InputManager.ActiveDevice.Action3.WasPressed || 
                                   Input.GetKeyDown(KeyCode.JoystickButton2) || 
                                   Input.GetKeyDown(KeyCode.DownArrow) ||
                                   Input.GetKeyDown(KeyCode.Joystick1Button0);

                if (pressedFire) {
                    FireAtTarget(mCurrentTarget);
                }
            }
        }
        
        base.OnExecute();
    }

    /// <summary>
    /// Returns the owning entity of the best hit, or null when no hit passes every filter. Hits
    /// must be selectable units of type Unit or Ambient. The owner must not be flagged
    /// UntargetableByVRPowers, and it must not be attached to a ShieldedAttached parent.
    /// </summary>
    ISimTargetable SearchForTarget() {
        Transform sniperCameraTransform = CameraManager.Instance.GetCameraTransform(eCameraType.Primary);

        mCachedRay.origin = sniperCameraTransform.position;
        mCachedRay.direction = sniperCameraTransform.forward;
        float targetingRange = 50;
        // SphereCastAll returns every hit along the 50-unit path with a 0.85 radius, in no useful
        // order, so the loop ranks hits by angle instead.
        RaycastHit[] hits = Physics.SphereCastAll(mCachedRay, 0.85f, targetingRange, mSelectableLayerMask);
        ISimTargetable closestTarget = null;
        float closestTargetAngle = float.PositiveInfinity;
        for (int i = 0; i < hits.Length; ++i) {
            RaycastHit hit = hits[i];
            Selectable selectable = hit.collider.transform.GetComponent<Selectable>();
            if (selectable == null) {
                continue;
            }
            if (!selectable.CanBeSelected()) {
                continue;
            }
            if (!(selectable is SelectableUnit)) {
                continue;
            }

            SelectableUnit selectableUnit = selectable as SelectableUnit;
            if (selectableUnit.OwnerEntity.GetProto().EntityType != eEntityType.Unit && selectableUnit.OwnerEntity.GetProto().EntityType != eEntityType.Ambient) {
                continue;
            }
            if (selectableUnit.OwnerEntity.IsFlagSet(eEntityFlag.UntargetableByVRPowers)) {
                continue;
            }

            if (selectableUnit.OwnerEntity.AttachedTo != null && selectableUnit.OwnerEntity.AttachedTo.IsFlagSet(eEntityFlag.ShieldedAttached)) {
                continue;
            }

            // Angle in degrees between the view direction and the direction to the selectable.
            // Because only larger angles are skipped, ties go to the later hit: angles 4, 2, 2
            // select the third hit.
            float angle = Vector3.Angle(sniperCameraTransform.forward, selectable.transform.position - sniperCameraTransform.position);
            if (angle > closestTargetAngle) {
                continue;
            }

            closestTarget = selectableUnit.OwnerEntity;
            closestTargetAngle = angle;
        }

        return closestTarget;
    }

    /// <summary>
    /// Does nothing if the same target already has a reticle. Otherwise it shrinks away the old
    /// reticle, spawns a new one at the target's impact point, records the target and plays the
    /// lock-on sound.
    /// </summary>
    void LockOnToTarget(ISimTargetable target) {
        if (target == null) {
            return;
        }
        if (target == mCurrentTarget && mReticleObject != null) {
            return;
        }

        DestroyReticle();

        mReticleObject = TrashMan.spawn(mReticlePrefab, target.GetImpactPoint(), Quaternion.identity);
        // Parenting makes the reticle follow the target. Scale is set after parenting, so the
        // multiplier is relative to the target's own scale.
        mReticleObject.transform.parent = target.GetGameObject().transform;
        mReticleObject.transform.localScale = Vector3.one * target.GetReticleScaleMultiplier();

        MasterAudio.PlaySound3DAtTransformAndForget("bombard lock-on", mReticleObject.transform);

        mCurrentTarget = target;
    }

    /// <summary>
    /// Stops any tween on the reticle, shrinks it to half size over 0.1 s, and destroys it after
    /// the same delay. The field itself is left set.
    /// </summary>
    void DestroyReticle() {
        if (mReticleObject != null) {
            float tweenTime = 0.1f;
            HOTween.Kill(mReticleObject.transform);
            HOTween.To(mReticleObject.transform, tweenTime, "localScale", Vector3.one * 0.5f);
            Object.Destroy(mReticleObject, tweenTime);
        }
    }

    /// <summary>
    /// A null or untargetable target returns early, so it neither uses a shot nor starts a reload.
    /// </summary>
    void FireAtTarget(ISimTargetable target) {
        if (target == null || !target.CanBeTargeted()) {
            return;
        }

        mTargets.Add(target);

        CEntity entity = target as CEntity;

        CAbilityProto abilityProto = null;
        
        // Land movers get the ground explosion; every other move type gets the air explosion.
        if (entity.GetMoveType() == eEntityMoveType.Land) {
            abilityProto = CGame.GameDB.GetProto<CAbilityProto>(GetProto().ExplodeAbilityName);
        } else {
            abilityProto = CGame.GameDB.GetProto<CAbilityProto>(GetProto().ExplodeAirAbilityName);
        }
        abilityProto.Create(entity.AbilityElement);

        // For example, at time 10 with ReloadDuration 2, the next search happens once sim time
        // passes 12.
        mNextTargetTime = SimTime.time + GetProto().ReloadDuration;
        // The reload sound plays only when shots remain, so the last shot is silent.
        if (mTargets.Count < GetProto().MaxShots) {
            MasterAudio.PlaySoundAndForget(GetProto().ReloadSound);
        }

        DestroyReticle();
    }
}
