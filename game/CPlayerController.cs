/*
 * Turns the local player's input into actions on whatever the primary camera is looking at. Each
 * frame, UpdateInput sends button presses and releases to the current selectable and handles
 * pause, VR power and tower cycling. UpdateSelection then sphere-casts from the camera to choose a
 * new selectable and sets the controller's target from it. In late update a world cursor is placed
 * where the camera ray hits. The static CurrentSelectable mirrors the latest selection for other
 * code.
 */
using System;
using UnityEngine;
using InControl;

public class CPlayerController : CEntityController {
  /// <summary>
  /// One ray is reused by the cursor and selection casts; each sets origin and direction before
  /// use.
  /// </summary>
  private Ray mCachedRay = new Ray();

  private Selectable mCurrentSelectable;

  private GameObject mWorldCursorObject;
  private ParticleSystem mWorldCursorEnergyFullParticleSystem;

  private CPlayer mPlayerControlTarget;

  public static Selectable CurrentSelectable { get; protected set; }

  public CPlayerController(CEntity controlTarget) : base(controlTarget) {
    mPlayerControlTarget = controlTarget as CPlayer;
  }

  public override void Cleanup() {
    if (mWorldCursorObject != null) {
      UnityEngine.Object.Destroy(mWorldCursorObject);
    }
    base.Cleanup();
  }

  public override void OnUpdate() {
    // Input runs before selection, so presses go to the selectable chosen last frame.
    UpdateInput();

    UpdateSelection();

    // After a loss, input and selection still run but the base update is skipped.
    if (CGame.Instance.GameLost) return;

    base.OnUpdate();
  }

  public override void OnLateUpdate() {
    UpdateWorldCursor();

    base.OnLateUpdate();
  }

  private void UpdateWorldCursor() {
    if (mWorldCursorObject == null) {
      // The cursor is created on first use and destroyed in Cleanup.
      mWorldCursorObject = UnityEngine.Object.Instantiate(CResourceCache.Load("Prefabs/UI/World Cursor")) as GameObject;
      mWorldCursorEnergyFullParticleSystem = mWorldCursorObject.GetComponentInChildren(typeof (ParticleSystem)) as ParticleSystem;
    }

    // we don't want to use the entity's transform for the ray cast because the VR perspective
    // is a function of the player's transform + camera transform;
    Transform t = CameraManager.Instance.GetCameraTransform(eCameraType.Primary);

    mCachedRay.origin = t.position;
    mCachedRay.direction = t.forward;

    RaycastHit hit;
    // The cursor is hidden while VR power is in use or when the ray hits nothing within range.
    if (!mPlayerControlTarget.UsingVRPower && Physics.Raycast(mCachedRay, out hit, GetPlayerRaycastLength())) {
      mWorldCursorObject.SetActive(true);
      mWorldCursorObject.transform.position = hit.point;
      // The particle effect emits only while energy is full.
      mWorldCursorEnergyFullParticleSystem.enableEmission = (ControlTarget.StatElement.GetStat<CStatEnergy>().GetFraction() >= 1f);
    }
    else {
      mWorldCursorObject.SetActive(false);
    }
  }

  private float GetPlayerRaycastLength() {
    // Range is 100 when a HubController exists, otherwise 40.
    return HubController.Instance == null ? 40f : 100f;
  }

  private void UpdateInput() {
    InputDevice inputDevice = InputManager.ActiveDevice;

    if (mCurrentSelectable != null) {
      // Action1 to Action4 map to indices 0 to 3 on the selectable, with joystick buttons and keys
      // as alternates. Press and release are sent separately, so the selectable can track holds.
      if (inputDevice.Action1.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton0)) {
        mCurrentSelectable.OnActivate(0, true);
      }
      if (inputDevice.Action1.WasReleased || Input.GetKeyUp(KeyCode.JoystickButton0)) {
        mCurrentSelectable.OnActivate(0, false);
      }

      // Escape also counts as Action2.
      if (inputDevice.Action2.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton1) 
        || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Joystick1Button1)) {
        mCurrentSelectable.OnActivate(1, true);
      }
      if (inputDevice.Action2.WasReleased || Input.GetKeyUp(KeyCode.JoystickButton1)
        || Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Joystick1Button1)) {
        mCurrentSelectable.OnActivate(1, false);
      }

      if (inputDevice.Action3.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton2)) {
        mCurrentSelectable.OnActivate(2, true);
      }
      if (inputDevice.Action3.WasReleased || Input.GetKeyUp(KeyCode.JoystickButton2)) {
        mCurrentSelectable.OnActivate(2, false);
      }

      if (inputDevice.Action4.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton3) || Input.GetKeyDown(KeyCode.UpArrow)) {
        mCurrentSelectable.OnActivate(3, true);
      }
      if (inputDevice.Action4.WasReleased || Input.GetKeyUp(KeyCode.JoystickButton3) || Input.GetKeyUp(KeyCode.UpArrow)) {
        mCurrentSelectable.OnActivate(3, false);
      }
    }
    
    if (!SimTime.paused) {
      // Action3's release also reaches the selectable as index 2 above; here it fires VR power
      // when energy is full and the game is not paused.
      if (Input.GetKeyUp(KeyCode.Joystick1Button0) || inputDevice.Action3.WasReleased) {
        if (ControlTarget.StatElement.GetStatFraction<CStatEnergy>() >= 1f) {
          (ControlTarget as CPlayer).ActivateVRPower();
        }
      }
    }

    if (inputDevice.GetControl(InputControlType.Start).WasPressed || Input.GetKeyUp(KeyCode.Menu)) {
      // The HUD gets first claim on Start. Otherwise Start toggles pause while the map is running
      // or paused, or starts the map from any other state unless placement is blocked.
      bool startHandled = (UIHUDController.Instance != null && UIHUDController.Instance.OnStartPressed());
      if (!startHandled) {
        if (CGame.Instance.CurrentMap.State == eMapState.Running || CGame.Instance.CurrentMap.State == eMapState.Paused) {
          CGame.Instance.TogglePause();
        }
        else if (!mPlayerControlTarget.BlockPlacement) {
          CGame.Instance.CurrentMap.SetState(eMapState.Running);
        }
      }
    }

    if (UIHUDController.Instance != null && !mPlayerControlTarget.BlockPlacement) {
      // The left bumper is paired with RightArrow and the right bumper with LeftArrow.
      if (inputDevice.GetControl(InputControlType.LeftBumper).WasPressed || Input.GetKeyUp(KeyCode.JoystickButton4)
        || Input.GetKeyUp(KeyCode.RightArrow)) {
        UIHUDController.Instance.CycleTowerType(false);
      }
      if (inputDevice.GetControl(InputControlType.RightBumper).WasPressed || Input.GetKeyUp(KeyCode.JoystickButton5)
        || Input.GetKeyUp(KeyCode.LeftArrow)) {
        UIHUDController.Instance.CycleTowerType(true);
      }
    }

    if (Input.GetKeyDown(KeyCode.Y)) {
      GameHook.ToggleYInvert();
    }
  }

  private void OnTimeScale(ref float timeScale) {
    timeScale *= 0.1f;
  }

  private void UpdateSelection() {
    Selectable selectable = GetBestRaycastHit(CameraManager.Instance.GetCameraTransform(eCameraType.Primary)
      , GetPlayerRaycastLength(), 1 << LayerMask.NameToLayer("Selectable"));

    Select(selectable);
  }

  private Selectable GetBestRaycastHit(Transform t, float distance, int layerMask) {
    mCachedRay.origin = t.position;
    mCachedRay.direction = t.forward;

    // A sphere of radius 0.85 makes small or off-center selectables easier to hit.
    RaycastHit[] hits = Physics.SphereCastAll(mCachedRay, 0.85f, distance, layerMask);

    Selectable newSelectable = null;
    float bestScore = float.PositiveInfinity;
    for (int i = 0; i < hits.Length; i++) {
      Selectable selectable = hits[i].collider.transform.GetComponent<Selectable>();
      if (selectable == null) continue;
      if (!selectable.CanBeSelected()) continue;

      Vector3 targetVec = selectable.transform.position - t.position;

      float distToTarget = targetVec.sqrMagnitude;
      // Clamped: rounding can put the dot of two unit vectors just past 1, where Acos gives NaN.
      float dotToTarget = Mathf.Clamp(Vector3.Dot(t.forward, targetVec.normalized), -1f, 1f);
      float angleToTarget = Mathf.Acos(dotToTarget) * Mathf.Rad2Deg;

      // Lower is better; the angle is cubed and weighted 100, so aim dominates distance. A
      // selectable 5 units away at 2 degrees scores 25 + 800 = 825, while one 20 units away at 0.5
      // degrees scores 400 + 12.5 = 412.5 and wins.
      float score = distToTarget * 1f + angleToTarget * angleToTarget * angleToTarget * 100f;

      // An equal score replaces the earlier hit, so the last of tied hits wins.
      if (score > bestScore) {
        continue;
      }

      // We've found the best so far
      newSelectable = selectable;
      bestScore = score;
    }

    // Null when nothing selectable was hit.
    return newSelectable;
  }

  protected virtual void Select(Selectable selectable) {
    // Runs every frame, with null too when nothing is hit.
    Selectable.Select(selectable);

    mCurrentSelectable = selectable;
    CurrentSelectable = mCurrentSelectable;

    // native
    if (selectable != null) {
      // Only unit selectables become the controller's target; anything else clears it.
      if (selectable is SelectableUnit) {
        ISimTargetable target = (selectable as SelectableUnit).OwnerEntity;
        SetTarget(target);
      }
      else {
        SetTarget(null);
      }
    }
    else {
      SetTarget(null);
    }
  }
}
