/*
 * A world-space button for one tower type. SetTowerProto fills the labels, spawns the tower's UI
 * visual and prepares the tooltip. Each Update dims unselected text, turns an unaffordable cost
 * red and closes the tooltip on input. Select on an unselected button selects its tower; Select
 * again opens that button's tooltip through a broadcast to every button under the same parent.
 */
using UnityEngine;

public class UITowerSelectButton : UIWorldButton
{
    public TMPro.TextMeshPro TowerName;
    public TMPro.TextMeshPro TowerCost;
    public Transform VisualAttachAnchor;

    public UIProtoTowerDetails TowerTooltip;

    public float UnselectedTextColorFraction = 0.6f;

    public GameObject HoveredObject;
    public TMPro.TextMeshPro HoveredLabel;

    public CUnitProto TowerProto { get; protected set; }

    protected GameObject        mTowerUIVisual = null;
    protected Color             mDefaultNameColor;
    protected Color             mDefaultCostColor;
    protected CCostCurrencyProto mCachedTowerCost = null;
    protected UITowerVisual     mTowerVisualComponent = null;
    private bool                mHidTooltipThisUpdate = false;
    private bool                mSkipUpdateCheck = false;

    public void SetTowerProto(CUnitProto towerProto)
    {
        TowerProto = towerProto;
        if (TowerProto == null)
        {
            return;
        }

        TowerName.text = TowerProto.GetDisplayName();
        // Default colors are captured here, so the dimming in Update scales from these values each
        // frame instead of compounding.
        mDefaultNameColor = TowerName.color;

        // A cost of any other type leaves this null, and it is passed as null to CanAfford in
        // Update.
        mCachedTowerCost = towerProto.Cost as CCostCurrencyProto;
        TowerCost.text = TowerProto.Cost.ToString();
        mDefaultCostColor = TowerCost.color;

        if (string.IsNullOrEmpty(TowerProto.UIVisualPrefabName) == false)
        {
            mTowerUIVisual = Instantiate(CResourceCache.Load(TowerProto.UIVisualPrefabName), VisualAttachAnchor.position, VisualAttachAnchor.rotation) as GameObject;
            mTowerUIVisual.transform.parent = VisualAttachAnchor;

            mTowerVisualComponent = mTowerUIVisual.GetComponent<UITowerVisual>();
        }

        TowerTooltip.PopulateInfo(TowerProto, false);
    }

    protected override void Update()
    {
        // eat stray tooltip shows this frame
        mHidTooltipThisUpdate = false;

		bool isSelected = (UIHUDController.Instance.GetSelectedTowerProto() == TowerProto);
        SelectedVisual.SetActive(isSelected);

        // Unselected labels are multiplied by 0.6 by default, which also scales alpha, so white
        // becomes grey at 0.6 alpha.
        TowerName.color = mDefaultNameColor * (isSelected ? 1f : UnselectedTextColorFraction);
        bool canAfford = CGame.Instance.Player.CanAfford(mCachedTowerCost);
        Color costColor = canAfford ? mDefaultCostColor : Color.red;
        TowerCost.color = costColor * (isSelected ? 1f : UnselectedTextColorFraction);

        if (mTowerVisualComponent != null)
        {
            mTowerVisualComponent.SetVisual(mHovered, isSelected);
        }

        var device = InControl.InputManager.ActiveDevice;
        // mSkipUpdateCheck is set when Select opens the tooltip; it skips this closing check once
        // and is cleared below.
        if (IsTooltipVisible() && !mSkipUpdateCheck)
        {
            // Any button or bumper press, or another tower becoming selected, closes the tooltip,
            // and mHidTooltipThisUpdate then stops a Select in the same frame from reopening it.
            if (device.AnyButton.WasPressed || device.LeftBumper.WasPressed || device.RightBumper.WasPressed ||
                UIHUDController.Instance.GetSelectedTowerProto() != TowerProto)
            {
                ShowTooltip(null);
                mHidTooltipThisUpdate = true;
            }
        }

        mSkipUpdateCheck = false;

        HoveredObject.SetActive(mHovered);
        string helpText = "";
        if (I2.Loc.LocalizationManager.CurrentLanguageCode == "en")
        {
            helpText = isSelected ? "Help" : "Select";
        }
        else
        {
            helpText = isSelected ? "帮助" : "选择";
        }
        
        HoveredLabel.text = helpText;

        base.Update();
    }

    protected override bool OnSelectableActivated(Selectable selectable, string command)
    {
        // An inactive button handles no command and returns false.
        if (!mActive)
        {
            return false;
        }

        if (string.Compare(command, "Select") == 0)
        {
            if (UIHUDController.Instance.GetSelectedTowerProto() == TowerProto)
            {
                if (!IsTooltipVisible() && !mHidTooltipThisUpdate)
                {
                    mSkipUpdateCheck = true;
                    // Every ShowTooltip receiver under the parent gets this button, so this
                    // button's tooltip opens and the others close.
                    transform.parent.BroadcastMessage("ShowTooltip", this);
                }
            }
            else
            {
                UIHUDController.Instance.SelectTowerProto(TowerProto);
            }

            return true;
        }
        else
        {
            return base.OnSelectableActivated(selectable, command);
        }
    }

    private void ShowTooltip(UITowerSelectButton showOnButton)
    {
        // Called with null to close, or through the broadcast with the button whose tooltip should
        // open.
        bool showTooltip = showOnButton == this;
        TowerTooltip.gameObject.SetActive(showTooltip);
    }

    private bool IsTooltipVisible()
    {
        return TowerTooltip.gameObject.activeSelf;
    }

    protected override float GetHoveredColorMultiplier()
    {
        return 1.25f;
    }
}
