/*
 * Drives one map pedestal in the hub. It shows the map's localized name, medal, lock globe and a
 * preview model, and turns commands from its two Selectable components into selection changes,
 * endless-mode toggling or a map launch. Awake wires the selectables and hides the UI, Start
 * applies progress the player has already seen, and OnSelectionChanged shows or hides the pedestal
 * and plays first-time medal and unlock animations. A launch passes through HubController's
 * selection check, a per-eye screen fade, a camera and music fade and finally CGame.LoadMap.
 * mMapUnlocked, set only by SetLocked, and mIsLaunching gate every launch path.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class HubMapSelect : MonoBehaviour
{
    /// <summary>
    /// Index of this pedestal among HubController's map items; CycleMap asks for ID plus or minus
    /// one.
    /// </summary>
    public int ID = -1;
    /// <summary>
    /// Used three ways: to read this map's progress, to fetch its CMapProto for the display name,
    /// and as the map passed to CGame.LoadMap.
    /// </summary>
    public string TargetMapProtoName;
    public GameObject UIRootObject;
    public Selectable MainSelectable;
    public TMPro.TextMeshPro MapDisplayNameComponent;
    public GameObject MedalObject;
    public Renderer MedalRenderer;
    public GameObject PadlockObject;
    public GameObject GlobeObject;
    public Transform ViewTransform;
    public GameObject EndlessRootObject;
    public GameObject EndlessEnabledVisualObject;
    public Selectable EndlessButtonSelectable;
    public Transform MapPreviewAnchor;
    public GameObject MapPreviewPrefab;
    public Renderer PreviewBaseRenderer;
    public Material PreviewBaseMaterialSelected;
    public Material PreviewBaseMaterialNotSelected;

    /// <summary>
    /// Stays false until SetLocked copies the progress flag. A locked map plays the locked sound
    /// instead of launching, and OnSelectableActivated skips the eye fade for it.
    /// </summary>
    protected bool mMapUnlocked;
    /// <summary>
    /// Set as the launch coroutine starts. From then on LaunchMapInternal returns early, so one
    /// pedestal starts at most one LaunchMapSequence.
    /// </summary>
    protected bool mIsLaunching;
    /// <summary>
    /// Passed to LoadMap on launch, and flipped between Normal and Endless by ToggleEndless.
    /// </summary>
    protected eMapMode mMapMode = eMapMode.Normal;

    /// <summary>
    /// Holds both selectables so SetCanSelect can switch them together.
    /// </summary>
    protected List<Selectable> mSelectables = new List<Selectable>();
    protected CMapProto mMapProto;
    protected GameObject mMapPreviewObject;
    Coroutine mMapPreviewHideCoroutine;
    Coroutine mUIHideCoroutine;

    /// <summary>
    /// This flag guards the fade-out path in OnSelectableActivated, so a repeated LaunchMap command
    /// starts only one pair of fades. It is set back to true after LoadMap in LaunchMapSequence,
    /// or at the end of the fade when no launch started.
    /// </summary>
    private bool isLaunchMapFinished = true;
    /// <summary>
    /// Per-eye screen faders. OnSelectableActivated fades both out, but only the left one's
    /// callback continues the launch.
    /// </summary>
    public OVRScreenFade LeftAnchor;
    public OVRScreenFade RightAnchor;

    public bool MapUnlocked
    {
        get
        {
            return mMapUnlocked;
        }
    }

    #region Unity Hooks
    /// <summary>
    /// Subscriptions made here are removed in OnDestroy. The UI is hidden without animation so it
    /// starts invisible; ShowUI is what activates it again when the pedestal is selected.
    /// </summary>
    void Awake()
    {
        // Set up selectables array
        mSelectables.Add(EndlessButtonSelectable);
        mSelectables.Add(MainSelectable);

        // Subscribe to selectable events
        EndlessButtonSelectable.SelectableActivatedHandler += OnSelectableActivated;
        // Only the main selectable's hover swaps the preview base material; the endless button
        // just forwards commands.
        MainSelectable.SelectableHoveredHandler += OnPreviewBaseSelectableHovered;
        MainSelectable.SelectableActivatedHandler += OnSelectableActivated;

        // Start with invisible UI root object, will show in Start
        HideUI(false);

        // Instantiate preview prefab if specified
        if (MapPreviewPrefab != null)
        {
            // The preview is parented to MapPreviewAnchor, and the show and hide animations scale
            // that anchor rather than the preview itself.
            mMapPreviewObject = GameObject.Instantiate(MapPreviewPrefab);
            mMapPreviewObject.transform.parent = MapPreviewAnchor;
            mMapPreviewObject.transform.localPosition = Vector3.zero;
            mMapPreviewObject.transform.localRotation = Quaternion.identity;

            // Start with invisible preview object
            HidePreviewObject(animated: false);
        }
    }

    void Start()
    {
        CProgressionElement progression = CGame.Instance.Player.ProgressionElement;

        if (progression != null)
        {
            CMapProgress progress = progression.GetMapProgress(TargetMapProtoName);
            // Only states the player has already seen are applied here. A medal or unlock not yet
            // seen waits for OnSelectionChanged, so its animation plays when the pedestal is first
            // selected.
            if (progress.SawMedalHubVisuals)
            {
                SetMedal(progress);
            }
            if (progress.SawUnlockMapHubVisuals)
            {
                SetLocked(progress);
            }

            // Only activate endless button if the map is completed
            EndlessRootObject.SetActive(progress.Medal != eMedal.None);

            // Always start with disabled endless state
            EndlessEnabledVisualObject.SetActive(false);
        }


        // Store this since we need it, had to wait for DB to be up
        mMapProto = CGame.GameDB.GetProto<CMapProto>(TargetMapProtoName);


        // Localize
        MapDisplayNameComponent.text = mMapProto.GetDisplayName();
    }
    #endregion

    #region UI Visibility

    /// <summary>
    /// Stopping a pending hide first keeps its coroutine from deactivating the UI after this show.
    /// Killing the transform's tweens stops a running shrink from fighting the grow. X and Y scale
    /// are tweened separately to 1 over ANIM_TIME, and Z is left untouched.
    /// </summary>
    void ShowUI()
    {
        CUnityExtensions.SafeStopCoroutine(this, mUIHideCoroutine);
        UIRootObject.SetActive(true);

        HOTween.Kill(UIRootObject.transform);
        HOTween.To(UIRootObject.transform, ANIM_TIME, new TweenParms().Prop("localScale", new Holoville.HOTween.Plugins.PlugVector3X(1.0f)));
        HOTween.To(UIRootObject.transform, ANIM_TIME, new TweenParms().Prop("localScale", new Holoville.HOTween.Plugins.PlugVector3Y(1.0f)));
    }

    /// <summary>
    /// Without animation the root is deactivated at once, and its scale is left as it was.
    /// </summary>
    void HideUI(bool animated = true)
    {
        if (animated)
        {
            CUnityExtensions.SafeStopCoroutine(this, mUIHideCoroutine);
            mUIHideCoroutine = StartCoroutine(UIHideSequence());
        }
        else
        {
            UIRootObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shrinks X and Y to 0, then deactivates the root once the ANIM_TIME tween has had time to
    /// finish.
    /// </summary>
    IEnumerator UIHideSequence()
    {
        HOTween.Kill(UIRootObject.transform);
        HOTween.To(UIRootObject.transform, ANIM_TIME, new TweenParms().Prop("localScale", new Holoville.HOTween.Plugins.PlugVector3X(0.0f)));
        HOTween.To(UIRootObject.transform, ANIM_TIME, new TweenParms().Prop("localScale", new Holoville.HOTween.Plugins.PlugVector3Y(0.0f)));

        yield return new WaitForSeconds(ANIM_TIME);
        UIRootObject.SetActive(false);
    }
    #endregion

    #region Preview Object Visibility

    /// <summary>
    /// The preview appears by resetting the anchor scale to zero and tweening it to one over
    /// PREVIEW_FADE_TIME with an overshooting EaseOutBack, after an ANIM_TIME delay. Does nothing
    /// when no preview prefab was set.
    /// </summary>
    void ShowPreviewObject()
    {
        if (mMapPreviewObject == null)
            return;

        CUnityExtensions.SafeStopCoroutine(this, mMapPreviewHideCoroutine);
        mMapPreviewObject.SetActive(true);
        MapPreviewAnchor.localScale = Vector3.zero;

        HOTween.Kill(MapPreviewAnchor);
        HOTween.To(MapPreviewAnchor, PREVIEW_FADE_TIME, "localScale", Vector3.one, false, EaseType.EaseOutBack, ANIM_TIME);
    }

    /// <summary>
    /// The animated path restarts the hide coroutine, so repeated calls leave only one hide
    /// running.
    /// </summary>
    void HidePreviewObject(bool animated = true)
    {
        if (mMapPreviewObject == null)
            return;

        if (animated)
        {
            CUnityExtensions.SafeStopCoroutine(this, mMapPreviewHideCoroutine);
            mMapPreviewHideCoroutine = StartCoroutine(PreviewObjectHideSequence());
        }
        else
        {
            mMapPreviewObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shrinks the anchor to an absolute zero scale over ANIM_TIME, then deactivates the preview.
    /// </summary>
    IEnumerator PreviewObjectHideSequence()
    {
        HOTween.Kill(MapPreviewAnchor);

        HOTween.To(MapPreviewAnchor, ANIM_TIME, "localScale", Vector3.zero, false);
        yield return new WaitForSeconds(ANIM_TIME);

        mMapPreviewObject.SetActive(false);
    }
    #endregion

    #region Event Handling

    /// <summary>
    /// Removes exactly the three handlers Awake added.
    /// </summary>
    void OnDestroy()
    {
        EndlessButtonSelectable.SelectableActivatedHandler -= OnSelectableActivated;
        MainSelectable.SelectableHoveredHandler -= OnPreviewBaseSelectableHovered;
        MainSelectable.SelectableActivatedHandler -= OnSelectableActivated;
    }

    /// <summary>
    /// Returns true when the command was handled here, and Selectable.OnActivate passes this value
    /// on. Unknown commands return false. A LaunchMap arriving while isLaunchMapFinished is false
    /// matches none of the later checks, so it also returns false.
    /// </summary>
    bool OnSelectableActivated(Selectable selectable, string command)
    {
        if (command.CompareTo("LaunchMap") == 0 && isLaunchMapFinished)
        {
            // A pedestal that is not selected, or is locked, only gets selected or refuses; the
            // view is not faded for that.
            if (!HubController.Instance.IsMapItemSelected(this) || !mMapUnlocked)
            {
                // LaunchMapInternal handles both cases itself: it selects this pedestal or plays
                // the locked sound, then returns.
                LaunchMapInternal(mMapMode);
                return true;
            }
            isLaunchMapFinished = false;

            // LaunchMapInternal runs only in the left eye's fade callback. The right fade is there
            // only for the visual, so both eyes darken together. The launch was chosen on this
            // selected pedestal, so a move off it during the fade selects it back; should the
            // launch still not start, a later command can launch again.
            LeftAnchor.StartCoroutine(LeftAnchor.FadeOut(() =>
            {
                HubController.Instance.SelectMapItem(this);
                LaunchMapInternal(mMapMode);
                isLaunchMapFinished = !mIsLaunching;
            }));
            RightAnchor.StartCoroutine(RightAnchor.FadeOut(() =>
            {
            }));

            return true;
        }

        if (command.CompareTo("SelectNextMap") == 0)
        {
            CycleMap();
            return true;
        }

        if (command.CompareTo("SelectPreviousMap") == 0)
        {
            CycleMap(false);
            return true;
        }

        if (command.CompareTo("ToggleEndless") == 0)
        {
            ToggleEndless();
            return true;
        }

        return false;
    }


    void OnPreviewBaseSelectableHovered(Selectable selectable, bool hovered)
    {
        SetPreviewBaseMaterial(hovered);
    }
    #endregion

    #region Action Methods

    public void Launch(eMapMode mapMode)
    {
        LaunchMapInternal(mapMode);
    }

    /// <summary>
    /// Asks HubController for the neighbouring item by index. With ID 3, next selects 4 and
    /// previous selects 2.
    /// </summary>
    void CycleMap(bool next = true)
    {
        HubController.Instance.SelectMapItem(ID + (next ? 1 : -1));
    }

    /// <summary>
    /// Three gates run in order: an unselected pedestal is only selected, a launch already under
    /// way is ignored, and a locked map only plays the locked sound. Each sound plays only when
    /// HubController names one.
    /// </summary>
    void LaunchMapInternal(eMapMode mapMode)
    {
        if (!HubController.Instance.IsMapItemSelected(this))
        {
            HubController.Instance.SelectMapItem(this);
            return;
        }

        if (mIsLaunching)
            return;

        bool isLocked = !mMapUnlocked;

        if (isLocked)
        {
            if (!string.IsNullOrEmpty(HubController.Instance.MapEnterLockedSound))
            {
                MasterAudio.PlaySoundAndForget(HubController.Instance.MapEnterLockedSound);
            }
            return;
        }

        if (!string.IsNullOrEmpty(HubController.Instance.MapEnterSuccessSound))
        {
            MasterAudio.PlaySoundAndForget(HubController.Instance.MapEnterSuccessSound);
        }

        // Set before the coroutine starts, so a second call in the same frame returns early.
        mIsLaunching = true;
        StartCoroutine(LaunchMapSequence(mapMode));
    }

    /// <summary>
    /// The camera and the music both fade over 1 second. The 1.5 second wait lets them finish
    /// before LoadMap switches maps.
    /// </summary>
    IEnumerator LaunchMapSequence(eMapMode mapMode)
    {
        // Start by fading out in camera manager
        CameraManager.Fade(type:eCameraType.Primary,mode: eCameraFadeMode.Out, time: 1f);

        // Fade out music, sound
        MasterAudio.FadeAllPlaylistsToVolume(0, 1);

        yield return new WaitForSeconds(1.5f);

        CGame.Instance.LoadMap(TargetMapProtoName, mapMode);
        isLaunchMapFinished = true;
    }
    /// <summary>
    /// Flips the mode and shows the endless marker only in Endless mode. The label is rebuilt from
    /// the proto's display name, so repeated toggles never stack suffixes.
    /// </summary>
    void ToggleEndless()
    {
        mMapMode = mMapMode == eMapMode.Normal ? eMapMode.Endless : eMapMode.Normal;
        EndlessEnabledVisualObject.SetActive(mMapMode == eMapMode.Endless);
        // The English suffix is used when the current language code is "en", and the other literal
        // for every other language.
        var endLessStr = LocalizationManager.CurrentLanguageCode == "en" ? " endless" : " 无尽关卡";

        if (mMapMode == eMapMode.Endless)
            MapDisplayNameComponent.text = mMapProto.GetDisplayName() + endLessStr;
        else
            MapDisplayNameComponent.text = mMapProto.GetDisplayName();
    }
    #endregion

    #region Medal

    /// <summary>
    /// When SawMedalHubVisuals is still false and there is a medal, this plays the award animation
    /// once. It then marks the medal as seen and saves the profile, so the animation never replays.
    /// </summary>
    void SetMedal(CMapProgress mapProgress)
    {
        eMedal medal = mapProgress.Medal;

        // Without a medal there is nothing to award, and the award stays unseen for the first one.
        if (mapProgress.SawMedalHubVisuals || medal == eMedal.None)
        {
            SetMedalMaterial(medal);
        }
        else
        {
            // The seen flag is set and saved at once while the animation runs, so the award plays
            // only once even if the animation is cut short.
            StartCoroutine(MedalUnlockedSequence(medal));
            mapProgress.SawMedalHubVisuals = true;
            CGame.Instance.SaveProfile();
        }
    }

    /// <summary>
    /// The medal is hidden while the award effect plays, then shown with its material after 2
    /// seconds.
    /// </summary>
    IEnumerator MedalUnlockedSequence(eMedal medal)
    {
        MedalObject.SetActive(false);
        GameObject fxgo = CUtility.InstantiateAsChild(GameHook.Instance.HubMedalAwardPrefab, MedalObject.transform);
        // The effect is created under MedalObject for its position, but that object was just
        // deactivated. Detaching the effect keeps its world placement and stops it staying
        // inactive along with the hidden medal.
        fxgo.transform.parent = null;

        yield return new WaitForSeconds(2.0f);

        SetMedalMaterial(medal);
    }

    /// <summary>
    /// None hides the medal and leaves its material unchanged. Each other medal assigns the
    /// matching shared material from GameHook.
    /// </summary>
    void SetMedalMaterial(eMedal medal)
    {
        MedalObject.SetActive(medal != eMedal.None);
        switch (medal)
        {
            case eMedal.None:
                break;
            case eMedal.Bronze:
                MedalRenderer.sharedMaterial = GameHook.Instance.BronzeMedalMat;
                break;
            case eMedal.Silver:
                MedalRenderer.sharedMaterial = GameHook.Instance.SilverMedalMat;
                break;
            case eMedal.Gold:
                MedalRenderer.sharedMaterial = GameHook.Instance.GoldMedalMat;
                break;
        }
    }
    #endregion

    #region Locked

    /// <summary>
    /// The globe shows while the map is locked or its unlock has not been seen, so it is present
    /// for the unlock animation to shake. Unlocked and unseen: globe shown, animation started, flag
    /// saved. Unlocked and seen: globe hidden. Locked: globe shown and medal hidden.
    /// </summary>
    void SetLocked(CMapProgress mapProgress)
    {
        bool locked = !mapProgress.Unlocked;
        GlobeObject.SetActive(locked || !mapProgress.SawUnlockMapHubVisuals);

        if (locked)
        {
            MedalObject.SetActive(false);
        }

        mMapUnlocked = mapProgress.Unlocked;

        if (!locked && !mapProgress.SawUnlockMapHubVisuals)
        {
            StartCoroutine(MapUnlockedSequence());
            mapProgress.SawUnlockMapHubVisuals = true;
            CGame.Instance.SaveProfile();
        }
    }

    /// <summary>
    /// Spawns the unlock effect under this pedestal and shakes the globe. After 1 second the globe
    /// is hidden while the effect plays on.
    /// </summary>
    IEnumerator MapUnlockedSequence()
    {
        CUtility.InstantiateAsChild(GameHook.Instance.HubLevelUnlockPrefab, transform);
        StartCoroutine(CUtility.ShakeTransform(GlobeObject.transform, 1.0f, 0.2f, 0.3f, 0.1f, true));

        yield return new WaitForSeconds(1.0f);     // Wait for the visual to play out a little
        GlobeObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Sets both the endless button and the main selectable; Selectable.Select deselects any
    /// selectable whose CanSelect is false.
    /// </summary>
    public void SetCanSelect(bool canSelect)
    {
        foreach (Selectable selectable in mSelectables)
        {
            selectable.CanSelect = canSelect;
        }
    }

    /// <summary>
    /// Running SetMedal and SetLocked on every selection is what plays the first-time medal and
    /// unlock animations. Once their seen flags are saved, later calls only reapply materials and
    /// visibility.
    /// </summary>
    public void OnSelectionChanged(bool selected)
    {
        if (selected)
        {
            ShowPreviewObject();
            ShowUI();

            // Progression Anim -----------------------------------------------
            CProgressionElement progression = CGame.Instance.Player.ProgressionElement;
            if (progression != null)
            {
                CMapProgress progress = progression.GetMapProgress(TargetMapProtoName);
                SetMedal(progress);
                SetLocked(progress);
            }
        }
        else
        {
            HidePreviewObject(animated: true);
            HideUI(animated: true);
        }
    }

    /// <summary>
    /// Uses the selected material while hovered; does nothing when no base renderer is set.
    /// </summary>
    void SetPreviewBaseMaterial(bool hovered)
    {
        if (PreviewBaseRenderer != null)
        {
            PreviewBaseRenderer.sharedMaterial = hovered ? PreviewBaseMaterialSelected : PreviewBaseMaterialNotSelected;
        }
    }

    /// <summary>
    /// Duration of the preview grow-in only.
    /// </summary>
    const float PREVIEW_FADE_TIME = 0.15f;
    /// <summary>
    /// Used for the UI scale tweens, the preview shrink and the delay before the preview grows.
    /// </summary>
    const float ANIM_TIME = 0.25f;
}
