/*
 * Drives a tower's sell and upgrade reticle. Setup binds a tower, and each LateUpdate then
 * refreshes the name label, the cost labels and which child objects are shown. Visibility comes
 * from the ShowDetails and ShowSellConfirmation flags set from outside and from the map state.
 * Costs are cached so labels are rewritten only when values change, and disabling hides every
 * child.
 */
using UnityEngine;

public class UISellUpgradeReticle : MonoBehaviour {

    public GameObject BaseVisualObject;
    public GameObject SellTowerObject;
    public GameObject ConfirmSellTowerObject;
    public TMPro.TextMeshPro SellCostLabel;
    public GameObject UpgradeTowerObject;
    public TMPro.TextMeshPro UpgradeCostLabel;
    public GameObject TowerInfoObject;
    public TMPro.TextMeshPro TowerNameText;
 
    private CUnit                   mTower;
    private bool                    mShowDetails;
    private bool                    mShowSellConfirmation;

    /// <summary>
    /// Setup overwrites this with the tower's current level, so the name pulse in UpdateTowerInfo
    /// fires only on a later level change.
    /// </summary>
    private uint                    mLastTowerLevel = 1;
    /// <summary>
    /// Both caches start at 0, so a cost of 0 is never written to its label on the first update.
    /// </summary>
    private uint                    mCachedSellCostAmount = 0;
    private uint                    mCachedUpgradeCostAmount = 0;
    private Color                   mDefaultUpgradeTextFaceColor;

    public bool ShowDetails
    {
        get { return mShowDetails; }
        set { mShowDetails = value; }
    }

    public bool ShowSellConfirmation 
    {
        get { return mShowSellConfirmation; }
        set { mShowSellConfirmation = value; }
    }

	// Use this for initialization
	private void Start ()
    {
        // Remembered so the upgrade cost color can return from red once the player can afford the
        // upgrade.
        mDefaultUpgradeTextFaceColor = UpgradeCostLabel.faceColor;
	}

    private void OnDisable()
    {
        BaseVisualObject.SetActive(false);
        SellTowerObject.SetActive(false);
        ConfirmSellTowerObject.SetActive(false);
        UpgradeTowerObject.SetActive(false);
        TowerInfoObject.SetActive(false);
    }
	
    #region Public

    /// <summary>
    /// Must run before the first LateUpdate, because UpdateTowerInfo reads mTower without a null
    /// check.
    /// </summary>
    public void Setup(CUnit tower, bool showDetails)
    {
        mTower = tower;

        mShowDetails = showDetails;

        mLastTowerLevel = tower.GetUpgradeLevel();

        UpdateTowerInfo();

        UpdateAmounts();
    }

	private void LateUpdate ()
    {
        UpdateTowerInfo();

        UpdateAmounts();

        ShowHideReticleObjects();
	}

    #endregion
    #region Private
    private void UpdateTowerInfo()
    {
        uint level = mTower.GetUpgradeLevel();
        // Level 1 and below shows the bare name; higher levels append the number, so level 3 reads
        // as the name followed by 3.
        if (level <= 1)
        {
            TowerNameText.text = mTower.GetProto().GetDisplayName();
        }
        else
        {
            TowerNameText.text = string.Format("{0} {1}", mTower.GetProto().GetDisplayName(), level);
        }

        if (level != mLastTowerLevel)
        {
            // On a level change the label scales over 0.15 seconds from 0.9 back to its current
            // scale.
            Holoville.HOTween.HOTween.From(TowerNameText.transform,
                0.15f,
                "localScale",
                Vector3.one * 0.9f,
                false,
                Holoville.HOTween.EaseType.EaseOutQuad,
                0f);
        }

        mLastTowerLevel = level;
    }

    private void UpdateAmounts()
    {
        if (mTower == null)
        {
            return;
        }

        uint currentCost = mTower.GetSellCostAmount();
        if (mCachedSellCostAmount != currentCost)
        {
            mCachedSellCostAmount = currentCost;
            SellCostLabel.text = currentCost.ToString();
        }

        currentCost = mTower.GetUpgradeCostAmount();
        if (mCachedUpgradeCostAmount != currentCost)
        {
            mCachedUpgradeCostAmount = currentCost;
            UpgradeCostLabel.text = currentCost.ToString();
        }
    }


    private void ShowHideReticleObjects()
    {
        CMap map = CGame.Instance.CurrentMap;
        // Checked before any flags are applied, so with no map or tower the children keep their
        // last state.
        if (CGame.Instance.CurrentMap == null || mTower == null)
        {
            return;
        }

        bool showBaseVisual = !mShowDetails;
        // When confirmation is on, the confirm object replaces both the first sell button and the
        // upgrade button, and the base visual shows only while details are off.
        bool showSellInitial = mShowDetails && !mShowSellConfirmation;
        bool showSellConfirm = mShowSellConfirmation;
        bool showUpgrade = mShowDetails && !mShowSellConfirmation && mTower.HasUpgradesRemaining();
        bool showDetails = mShowDetails;

        switch (map.State)
        {
            case eMapState.Lost:
            case eMapState.Won:
                // Once the map is won or lost, only the base visual or the info panel can remain,
                // and the upgrade label keeps its last color.
                showSellInitial = showSellConfirm = showUpgrade = false;
                break;

            default:
            {
                bool canAfford = CGame.Instance.Player.CanAfford(mTower.GetUpgradeCost());
                UpgradeCostLabel.faceColor = canAfford ? mDefaultUpgradeTextFaceColor : Color.red;
            }
            break;
        }

        BaseVisualObject.SetActive(showBaseVisual);

        SellTowerObject.SetActive(showSellInitial);
                
        ConfirmSellTowerObject.SetActive(showSellConfirm);

        UpgradeTowerObject.SetActive(showUpgrade);

        TowerInfoObject.SetActive(showDetails);
    }

    #endregion
}
