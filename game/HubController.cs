/*
 * Drives the hub map-selection screen, where a planet is turned by the inverse of a view
 * transform's rotation to bring either a chosen map item or the main menu into view. Start gathers
 * every HubMapSelect and the UIHub in the scene, then picks a starting selection. Update routes
 * stick, bumper and key input to the map-item or main-menu handler, which step the selection
 * through SelectMapItem or SelectMainMenu. CurrentlySelectedMapID holds the selection (-1 is the
 * main menu), and mLastSelectedMapID remembers the last map so a later AutoSelectMapItem can
 * return to it. Update also shows the matching per-map object and sets what the platform back
 * button does.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using InControl;

public class HubController : MonoBehaviour 
{
    public string MapEnterSuccessSound;
    public string MapEnterLockedSound;

    /// <summary>
    /// Turned by tweens or set directly; its angle to mTargetPlanetRotation decides when input may
    /// step again.
    /// </summary>
    public Transform PlanetTransform;

    public Transform MainMenuViewTransform;

    /// <summary>
    /// Seconds for each animated planet turn.
    /// </summary>
    public float PlanetRotateDuration = 0.350f;
/// <summary>
/// One object per map ID 0 to 6; Update keeps only the one matching the current selection active.
/// </summary>
public GameObject map1Selectable;
public GameObject map2Selectable;
public GameObject map3Selectable;
public GameObject map4Selectable;
public GameObject map5Selectable;
public GameObject map6Selectable;
public GameObject map7Selectable;
public OVRPlatformMenu platformMenu;
public GameObject hubUIPanelHelp;

/// <summary>
/// -1 means no map has been chosen yet; it is only ever given non-negative IDs, so going to the
/// main menu keeps the last map.
/// </summary>
private int mLastSelectedMapID = -1;


    /// <summary>
    /// Filled once in Start; lookups by ID scan it in order.
    /// </summary>
    private List<HubMapSelect> mMapSelectItems = new List<HubMapSelect>();

    /// <summary>
    /// -1 means the main menu; 0 and up is a HubMapSelect ID.
    /// </summary>
    public int CurrentlySelectedMapID
    {
        get;
        protected set;
    }

    /// <summary>
    /// Assigned in Awake, so it is already set when other components run Start.
    /// </summary>
    public static HubController Instance
    {
        get;
        protected set;
    }

    public UIHub MainHubUI { get; protected set; }
    /// <summary>
    /// Where the current animated turn ends; ProcessMapItemInput compares the planet against it.
    /// </summary>
    private Quaternion mTargetPlanetRotation;
    /// <summary>
    /// Cleared after each stick step and set again when the stick is centred or the planet arrives,
    /// so a held stick steps once per turn.
    /// </summary>
    private bool mCanChangeSelection = true;
    /// <summary>
    /// Set whenever a map is selected or the help panel is up; while set on the main menu, the back
    /// button keeps ResetCursor instead of the quit prompt.
    /// </summary>
    private bool backButtonIsAssignedForOtherThing;
    /// <summary>
    /// Seconds counted with Time.deltaTime while waiting to clear the flag above.
    /// </summary>
    private float shortPressResetTimer;
    
    private void Awake()
    {
        Instance = this;
    }
	// Use this for initialization
	void Start () 
    {
        
        // Items must be gathered first, because AutoSelectMapItem searches this list.
        mMapSelectItems.AddRange(FindObjectsOfType<HubMapSelect>());
        MainHubUI = FindObjectOfType<UIHub>();
		AutoSelectMapItem(true);
	}
	


	// Update is called once per frame
	void Update () 
    {
        if (CurrentlySelectedMapID >= 0)
        {
            ProcessMapItemInput();
        }
        else
        {
            ProcessMainMenuInput();
        }



// Shows only the object for the selected map; an ID above 6 hits default and leaves the objects as
// they were.
switch (CurrentlySelectedMapID)
{
    case -1:
        map1Selectable.SetActive(false);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(false);

            // On the main menu with help hidden, the quit prompt is assigned only once the flag
            // has been clear for a frame.
            if (!hubUIPanelHelp.activeInHierarchy)
            {
                if (!backButtonIsAssignedForOtherThing)
                {
                    platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ShowConfirmQuit;
                }
                else
                {
                    // Example: at 60 fps about 61 frames pass before the count exceeds 1.0 and the
                    // flag clears; the quit handler is assigned on the next frame.
                    shortPressResetTimer += Time.deltaTime;

                    if (shortPressResetTimer > 1.0f)
                    {
                        backButtonIsAssignedForOtherThing = false;
                        shortPressResetTimer = 0.0f;
                    }
                }
            }
            else
            {
                backButtonIsAssignedForOtherThing = true;
                platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            }
            break;
    case 0:
            map1Selectable.SetActive(true);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(false);
            // Any selected map makes the back button reset the cursor rather than offer to quit.
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    case 1:
            map1Selectable.SetActive(false);
            map2Selectable.SetActive(true);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(false);
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    case 2:
            map1Selectable.SetActive(false);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(true);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(false);
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    case 3:
            map1Selectable.SetActive(false);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(true);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(false);
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    case 4:
            map1Selectable.SetActive(false);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(true);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(false);
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    case 5:
            map1Selectable.SetActive(false);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(true);
            map7Selectable.SetActive(false);
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    case 6:
            map1Selectable.SetActive(false);
            map2Selectable.SetActive(false);
            map3Selectable.SetActive(false);
            map4Selectable.SetActive(false);
            map5Selectable.SetActive(false);
            map6Selectable.SetActive(false);
            map7Selectable.SetActive(true);
            backButtonIsAssignedForOtherThing = true;
            platformMenu.shortPressHandler = OVRPlatformMenu.eHandler.ResetCursor;
            break;
    default:
            break;
}
        
}
    private void ProcessMapItemInput()
    {
        // A centred stick, under 0.1 either way, re-arms stepping.
        if (Mathf.Abs(InputManager.ActiveDevice.LeftStickX) < 0.1f)
        {

            mCanChangeSelection = true;
        }
        // So does the planet finishing its turn to within one degree, which lets a held stick step
        // once per turn.
        if (Quaternion.Angle(PlanetTransform.rotation, mTargetPlanetRotation) < 1.0f)
        {
            mCanChangeSelection = true;
        }

        if (mCanChangeSelection )
        {
            if (InputManager.ActiveDevice.LeftStickX < -0.1f || InputManager.ActiveDevice.LeftBumper.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton14) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                // Stepping left from the first map goes to the main menu with an animated turn.
                if (CurrentlySelectedMapID == 0)
                {
                    SelectMainMenu(true);
                }
                else
                {
                    SelectMapItem(CurrentlySelectedMapID-1);
                    mCanChangeSelection = false;
                }
            }
        }
        // The flag is read again, so a left step taken this frame stops a right step in the same
        // frame.
        if (mCanChangeSelection )
        {
            if (InputManager.ActiveDevice.LeftStickX > 0.1f || InputManager.ActiveDevice.RightBumper.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton15) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                // IDs past the last existing or unlocked item are refused inside SelectMapItem.
                SelectMapItem(CurrentlySelectedMapID+1);
                mCanChangeSelection = false;
            }
        }
        // Any of these back inputs returns to the main menu, animated.
        if((InputManager.ActiveDevice.AnyButton.WasPressed && InputManager.ActiveDevice.AnyButton.Handle.Equals("Button 1")) || Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Joystick1Button1) || InputManager.ActiveDevice.Action2.WasReleased)
        {
            SelectMainMenu(true);
        }
    }

    private void ProcessMainMenuInput()
    {
        // As on a map item, a released stick allows the next step; a step blocked on a map item
        // (stick held while going back) would otherwise block every selection from here.
        if (Mathf.Abs(InputManager.ActiveDevice.LeftStickX) < 0.1f)
        {
            mCanChangeSelection = true;
        }
        // Stepping right from the main menu opens map 0, still subject to the flag and the unlock
        // limit.
        if ( InputManager.ActiveDevice.LeftStickX > 0.1f || InputManager.ActiveDevice.RightBumper.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton15) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            SelectMapItem(0);
            mCanChangeSelection = false;
        }
    }

    /// <summary>
    /// With initial true, as from Start, the chosen map is set instantly with no sound and without
    /// the flag or unlock checks; otherwise it goes through SelectMapItem and animates.
    /// </summary>
    public void AutoSelectMapItem(bool initial=false)
    {

        // The first hub entry of a session opens on the main menu.
        bool forceMainMenu = initial && !GameHook.Instance.HubEnteredThisSession;

        // force main menu
        // if new unseen win
        // to play stage from there
        CProgressionElement progressionElement = CGame.Instance.Player.ProgressionElement;
        if (progressionElement != null)
        {
            // A won game whose win panel hasn't been seen also forces the main menu.
            if (progressionElement.WonTheGame() && !progressionElement.SawGameWinPanel)
            {
                forceMainMenu = true;
            }
        }

        if (forceMainMenu)
        {
            // Marked only on this forced path, so later initial calls this session aren't forced
            // here by the first-entry rule.
            GameHook.Instance.HubEnteredThisSession = true;
            SelectMainMenu(false);
        }
        else
        {
            // The initial pass starts at -1 so that finding no map falls back to the main menu;
            // later passes start at map 0.
            int mapIdToSelect = initial ? -1 : 0;
            // Later passes prefer the last map chosen in this hub.
            if (!initial && mLastSelectedMapID >= 0)
            {
                mapIdToSelect = mLastSelectedMapID;
            }
            else
            {
                // Otherwise match the last played map, then the highest unlocked one, by
                // TargetMapProtoName.
                HubMapSelect matchItem = mMapSelectItems.Find(item => item.TargetMapProtoName == CGame.Instance.LastPlayedMapName);
                if (matchItem == null)
                {
                    string unlockedHighestMap = CGame.Instance.Player.ProgressionElement.GetHighestUnlockedMapName();
                    matchItem = mMapSelectItems.Find(item => item.TargetMapProtoName == unlockedHighestMap);
                }
                if (matchItem != null)
                {
                    mapIdToSelect = matchItem.ID;
                }

            }

            if (mapIdToSelect >= 0)
            {
                if (initial)
                {
                    SelectMapInternal(mapIdToSelect, true);
                }
                else
                {
                    SelectMapItem(mapIdToSelect);
                }

            }
            else
            {
                // Instant on the initial pass, animated otherwise.
                SelectMainMenu(!initial);
            }
        }

    }

    /// <summary>
    /// Returns the first item with this ID, or null if none has it.
    /// </summary>
    public HubMapSelect GetMapItem(int mapID)
    {
        foreach(HubMapSelect item in mMapSelectItems)
        {
            if (item.ID == mapID)
                return item;
        }
        return null;
    }
    public bool IsMapItemSelected(HubMapSelect item)
    {
        return item.ID == CurrentlySelectedMapID;
    }
    /// <summary>
    /// Skips the current item, so no sound or tween restarts.
    /// </summary>
    public void SelectMapItem(HubMapSelect item)
    {
        if (IsMapItemSelected(item))
            return;

        SelectMapItem(item.ID);
    }

    public void SelectMapItem(int mapID)
    {
        if (!mCanChangeSelection)
            return;

        if (GetMapItem(mapID) == null)
            return;

        // Example: with map 3 locked the limit is 2, so a step from 2 to 3 is ignored.
        if (mapID > GetMaxSelectableMapID())
            return;

        ChangeSelectedMapSequence(mapID);
    }

    private void ChangeSelectedMapSequence(int newMapID)
    {
        // This updates CurrentlySelectedMapID first, so the lookup below returns the new item.
        SelectMapInternal(newMapID);

        HubMapSelect item = GetMapItem(CurrentlySelectedMapID);
        RotatePlanetAnimated(item.ViewTransform);
    }

    /// <summary>
    /// Returns one less than the lowest ID among locked items, or 1000000 when none is locked;
    /// taking the minimum means list order doesn't matter. Example: locked IDs 4 and 6 give 3.
    /// </summary>
    private int GetMaxSelectableMapID()
    {
        int maxMapID = 1000000;

        CProgressionElement progressionElement = CGame.Instance.Player.ProgressionElement;

        for(int i = 0; i < mMapSelectItems.Count; ++i)
        {
            if (!progressionElement.IsMapUnlocked(mMapSelectItems[i].TargetMapProtoName))
            {
                maxMapID = Mathf.Min(maxMapID, mMapSelectItems[i].ID - 1);
            }
        }

        return maxMapID;

    }

    private void SelectMapInternal(int mapID, bool setPlanetRotation = false)
    {

        for (int i = 0; i < mMapSelectItems.Count; ++i )
        {
            HubMapSelect item = mMapSelectItems[i];
            // Only neighbours within one step, capped by the unlock limit, stay selectable.
            // Example: selecting 2 with limit 5 enables items 1, 2 and 3; with limit 2 only 1 and
            // 2.
            item.SetCanSelect(item.ID >= mapID -1 && item.ID <= Mathf.Min(mapID + 1, GetMaxSelectableMapID()));
            item.OnSelectionChanged(mapID == item.ID);


            if (item.ID == mapID && setPlanetRotation)
            {
                // Resetting first means a view transform that moves with the planet is read as if
                // unturned, so the result doesn't depend on the planet's current pose.
                PlanetTransform.rotation = Quaternion.identity;
                PlanetTransform.rotation = Quaternion.Inverse(item.ViewTransform.rotation);
            }
        }
        // Only map IDs are remembered, never the main menu's -1.
        if(CurrentlySelectedMapID >= 0)
        {
            mLastSelectedMapID = CurrentlySelectedMapID;
        }
        CurrentlySelectedMapID = mapID;

    }

    /// <summary>
    /// Animated calls tween the planet and play the select sound; otherwise the planet snaps at
    /// once.
    /// </summary>
    private void SelectMainMenu(bool animated = false)
    {

        if (animated)
        {
            RotatePlanetAnimated(MainMenuViewTransform);
        }
        else
        {
            PlanetTransform.rotation = Quaternion.identity; // to stop timing issue
            PlanetTransform.rotation = Quaternion.Inverse(MainMenuViewTransform.rotation);
        }
        if (CurrentlySelectedMapID >= 0)
        {
            mLastSelectedMapID = CurrentlySelectedMapID;
        }
        CurrentlySelectedMapID = -1;
    }

    private void RotatePlanetAnimated(Transform targetTransform)
    {

        // Played for every animated turn, including turns back to the main menu.
        MasterAudio.PlaySound("UI hub map item select");



        // The planet is briefly reset to identity while the target is read, then restored so the
        // tween starts from where it was.
        Quaternion currentRotation = PlanetTransform.rotation;
        PlanetTransform.rotation = Quaternion.identity;
        mTargetPlanetRotation = Quaternion.Inverse(targetTransform.rotation);
        PlanetTransform.rotation = currentRotation;

        // do opposite rotation on the planet
        HOTween.Kill(PlanetTransform);
        // The Kill above stops any unfinished turn so this tween alone drives the rotation;
        // EaseOutQuint slows sharply near the end.
        HOTween.To(PlanetTransform, PlanetRotateDuration, new TweenParms()
            .Prop("rotation", mTargetPlanetRotation)
            .Ease(EaseType.EaseOutQuint));
    }
}
