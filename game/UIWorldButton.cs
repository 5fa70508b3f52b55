/*
 * Base for buttons in the 3D world. Awake finds a face renderer, reads its colour from the
 * _echoRGBA property, clones the face as hidden hovered and pressed copies with scaled colours,
 * and hooks the child Selectable's activate, click and hover events. Hover and press then switch
 * which of the face and its copies is visible. Update shows or hides the button by map state.
 * OnSelectableActivated applies the confirm step, offers the command to the hub UI, then runs
 * built-in commands; map changes fade both eyes and finish in a coroutine that reopens NextMap
 * handling.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;

//base class for (commonly) two-state UI elements embedded within the 3D game world.
public class UIWorldButton : MonoBehaviour
{
    public GameObject Visual;

    public GameObject SelectedVisual;

    /// <summary>
    /// Empty means map state is ignored and the button stays as Awake left it.
    /// </summary>
    public eMapState[] ActiveMapStates;

    [FormerlySerializedAs("HoverRenderers")]
    public Renderer[] FaceRenderers;

    /// <summary>
    /// When set, a first activation only shows ConfirmObject and a second runs the command.
    /// </summary>
    public bool ConfirmToActivate;
    public string ConfirmText;
    public TextMeshPro ConfirmLabel;
    public GameObject ConfirmObject;

    public bool HiddenInDemo;


    public TextMeshPro MainTextLabel;
    public Color MainTextDefaultColor;


    /// <summary>
    /// SetActive toggles this object without a null check, so the button needs a Selectable child.
    /// </summary>
    protected Selectable mSelectable;
    protected int mColorPropertyID;
    protected bool mActive;
    protected bool mConfirmShown;

    //keep track of hover status
    protected Color mHoveredColor;
    protected Color mDefaultColor;
    protected Color mPressedColor;
    protected bool mHovered;

    /// <summary>
    /// Hidden tinted clones of the first face renderer; null when there is no face renderer.
    /// </summary>
    protected GameObject mAutoPressedObject;
    protected GameObject mAutoHoveredObject;

    /// <summary>
    /// Overwritten in Awake from the objects named LeftEye and RightEye; their fades start map
    /// transitions.
    /// </summary>
    public OVRScreenFade LeftAnchor;
    public OVRScreenFade RightAnchor;

    protected virtual void Awake()
    {
        mColorPropertyID = Shader.PropertyToID("_echoRGBA");

        //if no renderers are assigned, find one from the visual and add it to the list.
        if (FaceRenderers.Length == 0 && Visual != null)
        {
            // Uses the first enabled renderer under Visual, inactive objects included, as the only
            // face. E.g. with a disabled first and an enabled second renderer, the second is
            // taken; with none, the array stays empty.
            Renderer[] renderers = Visual.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null)
                {
                    continue;
                }

                //don't assign from this object if it is disabled
                if (renderers[i].enabled == false)
                {
                    continue;
                }

                //add to the array, cap 1 per.
                Array.Resize(ref FaceRenderers, 1);
                FaceRenderers[0] = renderers[i];
                break;
            }
        }

        //keep track of color values if available
        if (FaceRenderers != null && FaceRenderers.Length > 0)
        {
            // Reads the shared material, so no copy is made; the Vector4 converts implicitly to
            // Color.
            mDefaultColor = FaceRenderers[0].sharedMaterial.GetVector(mColorPropertyID);
            // E.g. default (0.4, 0.2, 0.1, 0.5) gives hovered (0.8, 0.4, 0.2, 1) and pressed (0.2,
            // 0.1, 0.05, 1), since alpha is reset to 1 after scaling.
            mHoveredColor = mDefaultColor * GetHoveredColorMultiplier();
            mHoveredColor = mHoveredColor.WithAlpha(1.0f);
            mPressedColor = mDefaultColor * GetPressedColorMultiplier();
            mPressedColor = mPressedColor.WithAlpha(1.0f);

            // Auto-create, set as false by default. Does not support any other material settings as of right now
            mAutoHoveredObject = AutoCreateButtonVersion(FaceRenderers[0], mHoveredColor);
            mAutoPressedObject = AutoCreateButtonVersion(FaceRenderers[0], mPressedColor);
        }

        //event-hook from selectable parent
        mSelectable = GetComponentInChildren<Selectable>();
        // Without a Selectable the button gets no input events; OnDestroy removes these
        // subscriptions.
        if (mSelectable != null)
        {
            mSelectable.SelectableActivatedHandler += OnSelectableActivated;
            mSelectable.SelectableClickedHandler += OnInputClick;
            mSelectable.SelectableHoveredHandler += OnHover;
        }

        //optional main text label color
        if (MainTextLabel != null)
        {
            // The scene's face colour replaces the inspector value and serves as the hovered text
            // colour.
            MainTextDefaultColor = MainTextLabel.faceColor;
        }

        //set initial visibility
        SetActive(true, true);
        // Forced because mHovered already starts false, so an unforced call would skip setting the
        // unhovered look.
        SetVisualHovered(false, true);

        // GameObject.Find only finds active objects, so both eyes must be active when this Awake
        // runs.
        LeftAnchor = GameObject.Find("LeftEye").GetComponent<OVRScreenFade>();
        RightAnchor = GameObject.Find("RightEye").GetComponent<OVRScreenFade>();
    }
    /// <summary>
    /// Clones the renderer's object under the same parent and local transform, writes the colour
    /// into the clone's own material, and returns the clone inactive, named with the colour
    /// appended.
    /// </summary>
    private GameObject AutoCreateButtonVersion(Renderer sourceRenderer, Color newColor)
    {
        if (sourceRenderer == null)
        {
            return null;
        }

        GameObject newButtonObj = GameObject.Instantiate(sourceRenderer.gameObject);
        newButtonObj.name = sourceRenderer.gameObject.name + " " + newColor.ToString();
        newButtonObj.transform.parent = sourceRenderer.transform.parent;
        newButtonObj.transform.localPosition = sourceRenderer.transform.localPosition;
        newButtonObj.transform.localScale = sourceRenderer.transform.localScale;
        newButtonObj.transform.localRotation = sourceRenderer.transform.localRotation;

        Renderer newButtonRend = newButtonObj.GetComponent<Renderer>();
        newButtonRend.material.SetVector(mColorPropertyID, newColor.ToVector4());
        newButtonObj.SetActive(false);

        return newButtonObj;
    }

    /// <summary>
    /// Any matching state activates the button and no match deactivates it; with no map or an empty
    /// list nothing changes.
    /// </summary>
    protected virtual void Update()
    {
        //visibility update based on map state
        if (CGame.Instance.CurrentMap != null && ActiveMapStates.Length > 0)
        {
            eMapState state = CGame.Instance.CurrentMap.State;
            bool activatedByMapState = false;
            for (int i = 0; i < ActiveMapStates.Length; i++)
            {
                if (state == ActiveMapStates[i])
                {
                    SetActive(true, false);
                    activatedByMapState = true;
                }
            }

            if (activatedByMapState == false)
            {
                SetActive(false, false);
            }
        }
    }

    /// <summary>
    /// Unless forced, does nothing when unchanged; otherwise toggles Visual, if set, and the
    /// Selectable's object, so a hidden button also can't be selected.
    /// </summary>
    private void SetActive(bool active, bool force)
    {
        if (!force)
        {
            if (active == mActive)
            {
                return;
            }
        }

        mActive = active;
        if (Visual != null)
        {
            Visual.SetActive(active);
        }
        mSelectable.gameObject.SetActive(active);
    }

    protected virtual void OnDestroy()
    {
        if (mSelectable != null)
        {
            mSelectable.SelectableActivatedHandler -= OnSelectableActivated;
            mSelectable.SelectableClickedHandler -= OnInputClick;
            mSelectable.SelectableHoveredHandler -= OnHover;
        }
    }

    protected virtual void OnInputClick(Selectable selectable, bool down)
    {
        SetVisualPressed(down);
    }

    protected virtual void OnHover(Selectable selectable, bool hovered)
    {
        if (hovered)
        {
            SetVisualHovered(true);
        }
        else
        {
            SetVisualHovered(false);
            // Moving off the button withdraws a shown confirm prompt.
            ShowConfirm(false);
        }
    }


    /// <summary>
    /// Hovered shows the hovered copy and disables the face, and unhovered does the reverse. Any
    /// pressed copy hides, and the text dims to 75% of its colour unless hovered.
    /// </summary>
    private void SetVisualHovered(bool hovered, bool force = false)
    {
        if ((mHovered == hovered) && !force)
        {
            return;
        }

        mHovered = hovered;

        if (FaceRenderers != null && FaceRenderers.Length > 0)
        {
            mAutoHoveredObject.SetActive(mHovered);
        }

        // Deactivate or activate the two variants of this button
        if (mAutoHoveredObject != null)
            FaceRenderers[0].enabled = !mHovered;

        if (mAutoPressedObject != null)
            mAutoPressedObject.SetActive(false);

        //Update main text if used
        if (MainTextLabel != null)
        {
            MainTextLabel.faceColor = mHovered ? MainTextDefaultColor : (MainTextDefaultColor * 0.75f).WithAlpha(1.0f);
        }
    }

    /// <summary>
    /// Pressed shows only the pressed copy. Release shows the hovered copy if still hovered, else
    /// the face; e.g. release while hovered turns the hovered copy on and the face and pressed copy
    /// off.
    /// </summary>
    private void SetVisualPressed(bool pressed)
    {
        if (FaceRenderers != null && FaceRenderers.Length > 0)
        {
            mAutoHoveredObject.SetActive(!pressed && mHovered);
        }

        if (mAutoHoveredObject != null)
            FaceRenderers[0].enabled = !pressed && !mHovered;

        if (mAutoPressedObject != null)
            mAutoPressedObject.SetActive(pressed);
    }

    private void ShowConfirm(bool show)
    {
        if (!ConfirmToActivate)
        {
            return;
        }

        mConfirmShown = show;
        ConfirmObject.SetActive(show);
    }

    /// <summary>
    /// Returns whether the command was handled: false when inactive, for unknown commands, or while
    /// a NextMap is pending.
    /// </summary>
    protected virtual bool OnSelectableActivated(Selectable selectable, string command)
    {
        //block from further activation if not the map in question is not running
        if (!mActive)
        {
            return false;
        }

        // First activation shows the prompt and stops; the next hides it and falls through to the
        // command.
        if (ConfirmToActivate)
        {
            if (mConfirmShown)
            {
                ShowConfirm(false);
            }
            else
            {
                ShowConfirm(true);
                return true;
            }
        }

        //Passthrough any hub-specific commands
        if (HubController.Instance != null && HubController.Instance.MainHubUI.HubSelectableActivated(command))
        {
            return true;
        }

        // Reached when no hub exists or the hub UI declined; command names compare
        // case-sensitively.
        if (string.Compare(command, "StartMap") == 0)
        {
            // A repeat StartMap on a running map changes nothing.
            if (CGame.Instance.CurrentMap.State != eMapState.Running)
            {
                CGame.Instance.CurrentMap.SetState(eMapState.Running);
            }
            return true;
        }
        else if (string.Compare(command, "Pause") == 0)
        {
            CGame.Instance.SetPaused(true);
            return true;
        }
        else if (string.Compare(command, "Resume") == 0)
        {
            CGame.Instance.SetPaused(false);
            return true;
        }
        else if (string.Compare(command, "FastForward") == 0)
        {
            SimTime.ToggleFastForward();
            return true;
        }
        else if (string.Compare(command, "NextMap") == 0)
        {
            // Stops repeated NextMap presses while a transition is pending; the sequences set the
            // flag back after loading, and it is set back at once when there is nothing to go to.
            if (!isEnteringNextMapFinished)
            {
                return false;
            }
            isEnteringNextMapFinished = false;

            //if proto has additional maps, move to the next one
            CMapProto mapProto = CGame.Instance.CurrentMap.Proto;
            // A win-game map goes back to the hub; otherwise the first unlocked map loads in the
            // current mode. Only the left eye's fade runs the sequence.
            if (mapProto.MapFlags.Contains(eMapFlag.WinGame))
            {
                LeftAnchor.StartCoroutine(LeftAnchor.FadeOut(() => StartCoroutine(BackToHubSequence())));
                RightAnchor.StartCoroutine(RightAnchor.FadeOut(() => { }));
            }
            else if (mapProto.UnlockMaps != null && mapProto.UnlockMaps.Count > 0)
            {
                //we're going to a new reletively full map, so clear out the loaded scene
                LeftAnchor.StartCoroutine(LeftAnchor.FadeOut(() => StartCoroutine(NextMapSequence(mapProto.UnlockMaps[0], CGame.Instance.CurrentMap.MapMode))));
                RightAnchor.StartCoroutine(RightAnchor.FadeOut(() => { }));
            }
            else
            {
                // No sequence runs to set the flag back.
                isEnteringNextMapFinished = true;
            }
            return true;
        }
        else if (string.Compare(command, "QuitMap") == 0)
        {
            if (SimTime.paused)
            {
                CGame.Instance.TogglePause();
            }
            LeftAnchor.StartCoroutine(LeftAnchor.FadeOut(() => StartCoroutine(BackToHubSequence())));
            RightAnchor.StartCoroutine(RightAnchor.FadeOut(() => { }));
            return true;
        }
        else if (string.Compare(command, "Replay") == 0)
        {
            // Only sets CGame's restart flag and returns.
            CGame.Instance.RestartRequested = true;
            return true;
        }
        else if (string.Compare(command, "GoToMaps") == 0)
        {
            if (HubController.Instance != null)
            {
                HubController.Instance.AutoSelectMapItem(false);
            }

            return true;
        }
        else if (string.Compare(command, "ActivateVRPower") == 0)
        {
            CGame.Instance.Player.ActivateVRPower();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a primary camera fade-out, waits 1.1 s, exits to the hub, then lets NextMap run
    /// again.
    /// </summary>
    private System.Collections.IEnumerator BackToHubSequence()
    {
        CameraManager.Fade(eCameraType.Primary, eCameraFadeMode.Out, 1);

        yield return new WaitForSeconds(1.1f);

        CGame.Instance.ExitToHub();
        isEnteringNextMapFinished = true;
    }

    /// <summary>
    /// Same timing as BackToHubSequence, but loads the named map in the given mode.
    /// </summary>
    private System.Collections.IEnumerator NextMapSequence(string mapProtoName,eMapMode mapMode)
    {
        CameraManager.Fade(eCameraType.Primary, eCameraFadeMode.Out, 1);

        yield return new WaitForSeconds(1.1f);

        CGame.Instance.LoadMap(mapProtoName, mapMode);
        isEnteringNextMapFinished = true;
    }

    /// <summary>
    /// Tint factors read in Awake; overriding changes the pressed and hovered copies, e.g. 0.5
    /// halves the default colour.
    /// </summary>
    protected virtual float GetPressedColorMultiplier()
    {
        return 0.5f;
    }

    protected virtual float GetHoveredColorMultiplier()
    {
        return 2.0f;
    }

    /// <summary>
    /// Starts true so the first NextMap is accepted.
    /// </summary>
    private bool isEnteringNextMapFinished = true;
}
