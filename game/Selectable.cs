/*
 * Makes a scene object targetable. A static registry tracks every enabled Selectable, and Select
 * marks one as selected while deselecting the rest. Selection swaps an untargeted reticle for a
 * targeted one, and each LateUpdate both reticles, plus optional gamepad help, are turned toward
 * the camera root and scaled by distance. OnActivate turns a press or release into one of the
 * serialized commands, counts it, plays its sound and hands the command string to
 * SelectableActivatedHandler, whose result it returns. Awake builds the child objects, and Start
 * must run before LateUpdate reads the cached camera root.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serialized so commands can be set per object. Index 0 is shown as the A button help and index 1
/// as X.
/// </summary>
[System.Serializable]
public class SelectableActivationCommand
{
    // Command to be invoked on activation
    public string ActivationCommand = string.Empty;

    // Display string to show up on gamepad help, when selected
    public string ActivationCommandDisplayString = string.Empty;

    // Sound to play on activation
    public string ActivationSound = string.Empty;
}

public class Selectable : MonoBehaviour
{
    public delegate bool OnSelectableActivated(Selectable selectable, string command);
    public delegate void OnSelectableClicked(Selectable selectable, bool down);
    public delegate void OnSelectableHovered(Selectable selectable, bool hovered);

    /// <summary>
    /// When false, Select deselects this object even if it is the one passed in, and CanBeSelected
    /// returns false.
    /// </summary>
    public bool CanSelect = true;
    /// <summary>
    /// CanBeSelected checks this against SimTime.paused.
    /// </summary>
    public bool SelectWhilePaused = true;
    /// <summary>
    /// Multiplies the scale of the oriented objects, with or without distance scaling.
    /// </summary>
    public float SelectedScale = 1.0f;
    public bool OrientReticleToCamera = true;
    public bool ScaleReticleWithDistance = true;
    public GameObject ReticlePrefab;
    public GameObject UntargetedReticlePrefab;
    public string HoverSound = string.Empty;
    public SelectableActivationCommand[] ActivationCommands;

    // When a command is activated, the count will be incremented
    // If ActivationMax is greater than 0, the selectable cannot be activated
    // when the count reaches it.
    public int ActivationMax = 0;

    // Determines whether this selectable activates on mouse down
    // or mouse up.
    public bool ActivateOnDown = false;
    /// <summary>
    /// When true, Awake creates the help object, and LateUpdate, OnSelect and OnDeselect use it.
    /// </summary>
    public bool ShowGamepadHelp = false;

    /// <summary>
    /// These start as no-op lambdas, so calling them needs no null check. After a subscriber is
    /// added with +=, a bool delegate returns the result of the last subscriber invoked, and
    /// OnActivate reports that value.
    /// </summary>
    public OnSelectableActivated SelectableActivatedHandler = (Selectable selectable, string command) => { return false; };
    public OnSelectableClicked SelectableClickedHandler = (Selectable selectable, bool down) => { };
    public OnSelectableHovered SelectableHoveredHandler = (Selectable selectable, bool hovered) => { };

    protected GameObject mReticleObject;
    GameObject mUntargetedReticleObject;
    protected Transform mCameraRootTransform;
    protected bool mSelected;

    // This is incremented each time the selectable is activated.
    // See ActivationMax above.
    protected int mActivationCount;

    // Reference to the actual component that manages display of the gamepad help prefab.
    protected UIGamepadHelp mGamepadHelpComponent;

    /// <summary>
    /// Subclasses set this to keep both reticles hidden; LateUpdate then deactivates them every
    /// frame.
    /// </summary>
    protected bool mSuppressDefaultReticle
    {
        get;
        set;
    }

    // Keep track of all selectables
    static List<Selectable> mRegisteredSelectables = new List<Selectable>();
    /// <summary>
    /// Membership follows the enabled state, since OnEnable adds and OnDisable removes. Select
    /// therefore reaches only enabled selectables.
    /// </summary>
    public static List<Selectable> RegisteredSelectables
    {
        get { return mRegisteredSelectables; }
    }

    public bool Selected
    {
        get { return mSelected; }
    }

    #region Unity Hooks

    /// <summary>
    /// Both reticles are created as children. The untargeted one is forced active, while the
    /// targeted one waits for OnSelect.
    /// </summary>
    public virtual void Awake()
    {
        if (ReticlePrefab != null)
        {
            mReticleObject = SetupOrientedObject(ReticlePrefab);
        }

        if (UntargetedReticlePrefab != null)
        {
            mUntargetedReticleObject = SetupOrientedObject(UntargetedReticlePrefab);
            mUntargetedReticleObject.SetActive(true);
        }

        if (ShowGamepadHelp)
        {
            // NOTE: Awake happens before gamehook Awake, so don't be initializing things
            // in there
            GameObject go = GameObject.Instantiate(GameHook.Instance.GamepadHelpPrefab);
            if (go != null)
            {
                mGamepadHelpComponent = go.GetComponent<UIGamepadHelp>();
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                // The layer comes from GetSubObjectLayer, which subclasses may override.
                go.SetLayerRecursively(GetSubObjectLayer());

                // Set up help visuals for the buttons
                if (ActivationCommands.Length > 0)
                {
                    // Command 0 labels the A button and command 1 the X button, following the
                    // order of ActivationCommands.
                    mGamepadHelpComponent.SetControlHelp(eXboxControl.A, ActivationCommands[0].ActivationCommandDisplayString);
                }

                if (ActivationCommands.Length > 1)
                {
                    mGamepadHelpComponent.SetControlHelp(eXboxControl.X, ActivationCommands[1].ActivationCommandDisplayString);
                }
            }
            else
            {
                CLog.Error("gamepad help object was not successfully created");
            }
        }
    }

    public virtual void Start()
    {
        // Cached here because UpdateOrientedObject and GetOrientTargetPosition read it from
        // LateUpdate onward.
        mCameraRootTransform = CameraManager.Instance.GetCameraRootObject(eCameraType.Primary).transform;
    }

    protected virtual void OnEnable()
    {
        mRegisteredSelectables.Add(this);
    }

    protected virtual void OnDisable()
    {
        mRegisteredSelectables.Remove(this);
    }

    protected virtual int GetSubObjectLayer()
    {
        return LayerMask.NameToLayer("Default");
    }
    #endregion

    #region Object Selection

    /// <summary>
    /// Each registered selectable gets OnSelect or OnDeselect, and both return early when the state
    /// is unchanged. Passing null deselects every one. A target with CanSelect false is deselected
    /// rather than selected.
    /// </summary>
    public static void Select(Selectable selectable)
    {
        // Tell all selectables if they are selected or deselected
        for (int i = 0; i < mRegisteredSelectables.Count; ++i)
        {
            Selectable ss = mRegisteredSelectables[i];

            if (!ss.CanSelect)
            {
                if (ss.Selected)
                {
                    ss.OnDeselect();
                }
            }
            else if (selectable == ss)
            {
                ss.OnSelect();
            }
            else
            {
                ss.OnDeselect();
            }
        }
    }

    /// <summary>
    /// Returns null for a null prefab. Otherwise the instance sits at this object's origin with no
    /// local rotation.
    /// </summary>
    protected GameObject SetupOrientedObject(GameObject prefab)
    {
        if (prefab == null)
            return null;

        GameObject go = GameObject.Instantiate(prefab);
        go.transform.parent = transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;

        return go;
    }

    /// <summary>
    /// Runs after Update, so orientation uses the camera root's position for this frame.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (mSuppressDefaultReticle)
        {
            if (mReticleObject != null)
            {
                mReticleObject.SetActive(false);
            }
            if (mUntargetedReticleObject != null)
            {
                mUntargetedReticleObject.SetActive(false);
            }
        }
        else
        {
            UpdateOrientedObject(mReticleObject);
            UpdateOrientedObject(mUntargetedReticleObject);
        }

        if (ShowGamepadHelp)
        {
            UpdateOrientedObject(mGamepadHelpComponent.gameObject);
        }
    }

    /// <summary>
    /// Inactive objects are skipped. The object's forward axis is turned toward
    /// GetOrientTargetPosition, using the camera root's up as its up. With distance scaling, an
    /// object 3 units from the target with SelectedScale 0.5 gets local scale 1.5, so its apparent
    /// size stays about the same as the camera moves.
    /// </summary>
    protected void UpdateOrientedObject(GameObject orientedObject)
    {
        if (orientedObject != null && orientedObject.activeSelf == true)
        {
            if (OrientReticleToCamera)
            {
                Vector3 diff = (GetOrientTargetPosition() - this.transform.position).normalized;
                orientedObject.transform.rotation = Quaternion.LookRotation(diff, mCameraRootTransform.transform.up);
            }

            if (ScaleReticleWithDistance)
            {
                orientedObject.transform.localScale = Vector3.Distance(this.transform.position, GetOrientTargetPosition()) * Vector3.one * SelectedScale;
            }
            else
            {
                orientedObject.transform.localScale = Vector3.one * SelectedScale;
            }

        }
    }

    /// <summary>
    /// Subclasses may return another point to face; the default is the camera root.
    /// </summary>
    protected virtual Vector3 GetOrientTargetPosition()
    {
        return mCameraRootTransform.position;
    }

    /// <summary>
    /// Out-of-range indices give null, which OnActivate treats as nothing to do.
    /// </summary>
    protected SelectableActivationCommand GetActivationCommand(int commandIndex)
    {
        if (commandIndex < 0 || commandIndex >= ActivationCommands.Length)
        {
            return null;
        }

        return ActivationCommands[commandIndex];
    }

    /// <summary>
    /// With ActivationMax 2, the first two activations pass and the third is refused; 0 or less
    /// means no limit.
    /// </summary>
    protected virtual bool CanActivate()
    {
        return (ActivationMax <= 0 || mActivationCount < ActivationMax);
    }

    /// <summary>
    /// OnStartSelect plays the hover sound and calls the hover handler before mSelected is set.
    /// </summary>
    public virtual void OnSelect()
    {
        if (mSelected)
            return;

        OnStartSelect();

        mSelected = true;
        if (mReticleObject != null)
        {
            mReticleObject.SetActive(true);
        }
        if (mUntargetedReticleObject != null)
        {
            mUntargetedReticleObject.SetActive(false);
        }

        // Display help visual for 'A'
        if (ShowGamepadHelp && CanActivate() && ActivationCommands.Length > 0)
        {
            mGamepadHelpComponent.SetVisible(eXboxControl.A, true);
        }
    }
    protected virtual void OnStartSelect()
    {
        if (!string.IsNullOrEmpty(HoverSound))
        {
            MasterAudio.PlaySoundAndForget(HoverSound);
        }
        SelectableHoveredHandler(this, true);
    }
    /// <summary>
    /// Mirrors OnSelect: the hover handler receives false, the reticles swap back and the A help is
    /// hidden.
    /// </summary>
    public virtual void OnDeselect()
    {
        if (!mSelected)
            return;

        OnStartDeselect();

        mSelected = false;
        if (mReticleObject != null)
        {
            mReticleObject.SetActive(false);
        }
        if (mUntargetedReticleObject != null)
        {
            mUntargetedReticleObject.SetActive(true);
        }

        // Hide help visual for 'A'
        if (ShowGamepadHelp)
        {
            mGamepadHelpComponent.SetVisible(eXboxControl.A, false);
        }
    }

    protected virtual void OnStartDeselect()
    {
        SelectableHoveredHandler(this, false);
    }

    /// <summary>
    /// The click handler is told of every press and release before any check. Only the edge
    /// matching ActivateOnDown goes on, so a press and its release activate once. The count is
    /// raised before the handler runs, so a handler that returns false still uses up one of
    /// ActivationMax.
    /// </summary>
    public virtual bool OnActivate(int commandIndex, bool down)
    {
        // Notify anyone that was invoked
        SelectableClickedHandler(this, down);

        if (down != ActivateOnDown)
        {
            return false;
        }

        if (!CanActivate())
        {
            return false;
        }

        SelectableActivationCommand activationCommand = GetActivationCommand(commandIndex);
        if (activationCommand == null)
        {
            return false;
        }

        ++mActivationCount;
        if (!string.IsNullOrEmpty(activationCommand.ActivationSound))
        {
            MasterAudio.PlaySoundAndForget(activationCommand.ActivationSound);
        }

        // Give selectable handler an opportunity to deal with the activated command
        return SelectableActivatedHandler(this, activationCommand.ActivationCommand);
    }

    /// <summary>
    /// False when CanSelect is off, or when the simulation is paused and SelectWhilePaused is off.
    /// </summary>
    public virtual bool CanBeSelected()
    {
        if (!CanSelect)
            return false;

        if (SimTime.paused && !SelectWhilePaused)
            return false;

        return true;
    }
    #endregion
}
