/*
 * Fills a tower's detail panel in one of two states, chosen by whether the player's progression
 * has seen this tower. An unseen tower gets placeholder text, a red name, cleared stats and the
 * unseen container and visual. A seen tower gets level descriptions, stats, cost and the seen
 * visual, and then the base class sets its name and description. English is picked by language
 * code, and any other code gets the Chinese strings.
 */
using UnityEngine;

public class UIProtoTowerDetails : UIProtoDetails
{
    public GameObject SeenContainer;
    public GameObject UnseenContainer;

    public TMPro.TextMeshPro Level2DescriptionText;
    public TMPro.TextMeshPro Level3DescriptionText;

    public TMPro.TextMeshPro PowerText;
    public TMPro.TextMeshPro RangeText;
    public TMPro.TextMeshPro CooldownText;
    public TMPro.TextMeshPro CostText;

    public Transform TowerVisualAnchor;

    protected override	void Awake() { base.Awake(); }
	protected override	void Start () { base.Start(); }
	protected override	void Update () { base.Update(); }

    #region Public
    public override void PopulateInfo(CProtoData proto, bool hub)
    {
        Debug.Log("<color=cyan>" + proto.FileName + "</color>");
        CUnitProto towerProto = proto as CUnitProto;
        if (towerProto == null)
        {
            CLog.Error("proto is not tower proto");
            return;
        }

        CProgressionElement progression = CGame.Instance.Player.ProgressionElement;
        // A missing progression counts as unseen, so tower stats are never shown without a
        // progression to check.
        if (progression == null || progression.HasSeenTowerProto(proto.Name) == false)
        {
            string unknown = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? "Unknown" : " 未知";
            CUtility.TMProSetTextSafe(DisplayNameText, unknown);
            // Multiplying a Color by a float also scales its alpha, so WithAlpha restores full
            // opacity after darkening the red.
            DisplayNameText.color = (Color.red * 0.9f).WithAlpha(1f);
            DisplayNameText.outlineColor = (Color.red * 0.5f).WithAlpha(1f);
            string undiscoveredText = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ?  "Not yet unlocked" : " 未解锁";
            CUtility.TMProSetTextSafe(DescriptionText, undiscoveredText);
            DescriptionText.faceColor = Color.gray;
            CUtility.TMProSetTextSafe(Level2DescriptionText, string.Empty);
            CUtility.TMProSetTextSafe(Level3DescriptionText, string.Empty);
            CUtility.TMProSetTextSafe(PowerText, string.Empty);
            CUtility.TMProSetTextSafe(RangeText, string.Empty);
            CUtility.TMProSetTextSafe(CooldownText, string.Empty);
            CUtility.TMProSetTextSafe(CostText, "???");

            if (SeenContainer != null)
            {
                SeenContainer.SetActive(false);
            }

            if (UnseenContainer != null)
            {
                UnseenContainer.SetActive(true);
            }

            // The unseen visual comes from the unit's unseen prefab name.
            SpawnVisual(towerProto, TowerVisualAnchor, false, hub);
        }
        else
        {
            if (SeenContainer != null)
            {
                SeenContainer.SetActive(true);
            }

            if (UnseenContainer != null)
            {
                UnseenContainer.SetActive(false);
            }

            SpawnVisual(towerProto, TowerVisualAnchor, true, hub);

            string level2 = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? "Level 2: " : "等级2: ";
            CUtility.TMProSetTextSafe(Level2DescriptionText, level2 + towerProto.DescriptionLevel2);
            string level3 = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? "Level 3: " : "等级3: ";
            CUtility.TMProSetTextSafe(Level3DescriptionText, level3 +  towerProto.DescriptionLevel3);

            CUtility.TMProSetTextSafe(PowerText, towerProto.StatElementProto.GetStatProtoBaseValue(typeof(CStatPowerProto)).ToString());
            // Range is floored for display, so 4.9 shows as 4, while power keeps its full float
            // formatting.
            CUtility.TMProSetTextSafe(RangeText, Mathf.FloorToInt(towerProto.StatElementProto.GetStatProtoBaseValue(typeof(CStatRangeProto))).ToString());

            string seconds = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? " seconds" : " 秒";
            // Cooldown comes from the proto's primary ability calculation, not from a stat base
            // value.
            CUtility.TMProSetTextSafe(CooldownText, towerProto.CalculatePrimaryAbilityCooldown().ToString() + seconds);
            
            CUtility.TMProSetTextSafe(CostText, towerProto.Cost.ToString());
            
            // Only the seen branch calls the base, which overwrites name and description with the
            // tower's own; the unseen branch keeps its placeholders.
            base.PopulateInfo(proto, hub);
        }
    }
    #endregion
}
