/*
 * Extends the world button with a wave panel. The map's next-wave event shows the matching vehicle
 * icon, fills the tooltip and marks vehicles new to the map once; its wave-started event relabels
 * the panel and sets the wave number. Update runs the base button, refreshes the total, hides the
 * panel after a win or loss and closes an open tooltip on any press. The tooltip opens through the
 * ShowTooltip command.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

[System.Serializable]
public class WaveIconInfo
{
    public string ProtoName;
    public GameObject NextWaveIconObject;
}

//This class drives the hub's wave MSP display
public class UIWaveDisplay : UIWorldButton
{
    public GameObject NextWaveDisplayObject;
    public TextMeshPro NextWaveLabel;
    public Transform WaveIconContainer;
    public TextMeshPro CurrentWaveTextIndicator;
    public TextMeshPro MaxWavesTextIndicator;

    public WaveIconInfo[] WaveIconInfos;

    public UIProtoVehicleDetails VehicleTooltip;

    public GameObject HoveredObject;
    public GameObject NewlySeenVehicleObject;

    private Texture mWaveIconTexture;
    /// <summary>
    /// -1 makes the first check write the label unless the count itself is -1.
    /// </summary>
    private int mPreviousCurrentWave = -1;
    private int mPreviousTotalWaves = -1;
    /// <summary>
    /// Set when Update closed the tooltip, so a ShowTooltip command handled later that frame can't
    /// reopen it.
    /// </summary>
    private bool mHidTooltipThisUpdate = false;
    /// <summary>
    /// Set on opening so the next Update won't take the opening press as a close press; that Update
    /// clears it.
    /// </summary>
    private bool mSkipUpdateCheck = false;

    private List<CEntityProto> mSeenEntityProtos = new List<CEntityProto>();

    protected override void Awake()
    {
        // The handlers are static on CMap, so OnDestroy must remove these or the map keeps calling
        // a destroyed component.
        CMap.NextWaveProtoChangedHandler += OnNextChanged;
        CMap.WaveStartedHandler      += OnWaveStarted;
        base.Awake();
    }

    protected override void OnDestroy()
    {
        CMap.NextWaveProtoChangedHandler -= OnNextChanged;
        CMap.WaveStartedHandler      -= OnWaveStarted;
        base.OnDestroy();
    }

    // I2_Localize
    private void OnNextChanged(string protoName)
    {
        for (var i = 0; i < WaveIconInfos.Length; i++)
        {
            // Each matching icon is shown and the rest hidden; with no match every icon hides and
            // the label keeps its old text.
            if (WaveIconInfos[i].ProtoName.CompareTo(protoName) == 0)
            {
                NextWaveLabel.text = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? "Next:" : "下波攻击:";
                WaveIconInfos[i].NextWaveIconObject.SetActive(true);
                // From animates the container from 0.3 scale back to its current scale with an
                // elastic ease.
                HOTween.From(WaveIconContainer, 0.6f, new TweenParms().Prop("localScale", new Vector3(0.3f, 0.3f, 0.3f)).Ease(EaseType.EaseOutElastic));
            }
            else
            {
                WaveIconInfos[i].NextWaveIconObject.SetActive(false);
            }
        }

        CEntityProto proto = CGame.GameDB.GetProto<CEntityProto>(protoName);

        VehicleTooltip.PopulateInfo(proto, false);


        bool alreadySeen = mSeenEntityProtos.Contains(proto);
        bool mapSpecificNew = CGame.Instance.CurrentMap.Proto.NewVehicleProtos.Contains(protoName);
        // E.g. a vehicle listed as new for this map shows the marker on its first next-wave event
        // and not on later ones.
        bool newlyDiscovered = mapSpecificNew && !alreadySeen;
        NewlySeenVehicleObject.SetActive(newlyDiscovered);

        if (newlyDiscovered)
        {
            mSeenEntityProtos.Add(proto);
        }
    }

    private void OnWaveStarted()
    {
        NextWaveLabel.text = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? "Current:" : "本波攻击:";
        int currentWave = CGame.Instance.CurrentMap.GetCurrentWave();
        if (currentWave != mPreviousCurrentWave)
        {
            CurrentWaveTextIndicator.text = currentWave.ToString();
            mPreviousCurrentWave = currentWave;
        }
    }

    protected override void Update()
    {
        mHidTooltipThisUpdate = false;

        //do the world button behavior (hovering, confirming, etc.)
        base.Update();

        if (CGame.Instance.CurrentMap == null )
        {
            return;
        }

        //do the wave display behaviors
        int currentWave = CGame.Instance.CurrentMap.GetCurrentWave();
        int totalWaves = CGame.Instance.CurrentMap.NumTotalWaves();

        if (totalWaves != mPreviousTotalWaves)
        {
            MaxWavesTextIndicator.text = totalWaves.ToString();

            mPreviousTotalWaves = totalWaves;
        }


        // The same flag gates selection and clears the new-vehicle marker below.
        bool shouldShowNextWave = CGame.Instance.CurrentMap.State != eMapState.Lost && CGame.Instance.CurrentMap.State != eMapState.Won;
        NextWaveDisplayObject.SetActive(shouldShowNextWave);


        //have any buttons been pressed since last frame?
        InControl.InputDevice activeDevice = InControl.InputManager.ActiveDevice;
        if (IsTooltipVisible() && !mSkipUpdateCheck)
        {
            // Legacy input's joystick button 0 counts too.
            if (activeDevice.AnyButton.WasPressed || activeDevice.LeftBumper.WasPressed || activeDevice.RightBumper.WasPressed || Input.GetKeyDown(KeyCode.JoystickButton0))
            {
                ShowTooltip(false);
                mHidTooltipThisUpdate = true;
            }
        }
        mSkipUpdateCheck = false;



        HoveredObject.SetActive(mHovered && !IsTooltipVisible());

        mSelectable.CanSelect = shouldShowNextWave;
        if (NewlySeenVehicleObject.activeSelf && !shouldShowNextWave)
        {
            NewlySeenVehicleObject.SetActive(false);
        }
    }

    protected override bool OnSelectableActivated(Selectable selectable, string command)
    {
        // Always reports handled, even when the tooltip stays shut, so ShowTooltip never reaches
        // the base dispatch.
        if (string.Compare(command, "ShowTooltip") == 0)
        {
            if (!IsTooltipVisible() && !mHidTooltipThisUpdate)
            {
                mSkipUpdateCheck = true;
                ShowTooltip(true);
            }
            return true;
        }

        return base.OnSelectableActivated(selectable, command);
    }


    private void ShowTooltip(bool show)
    {
        VehicleTooltip.gameObject.SetActive(show);
    }
    private bool IsTooltipVisible()
    {
        return VehicleTooltip.gameObject.activeSelf;
    }
}
