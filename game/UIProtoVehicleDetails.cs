/*
 * Fills a vehicle's detail panel, switching on whether progression has seen this vehicle. An
 * unseen vehicle gets placeholder text, a red name and the unseen visual. A seen vehicle shows its
 * visual and, when a value label exists, a reward amount taken from its loot table's first
 * currency reward; the base class then fills name and description.
 */
using UnityEngine;

public class UIProtoVehicleDetails : UIProtoDetails
{
    public string VehicleProtoName;

    public GameObject SeenContainer;
    public GameObject UnseenContainer;

    public TMPro.TextMeshPro ValueText;
    public GameObject ValueIcon;

    public Transform VehicleVisualAnchor;

    public override void PopulateInfo(CProtoData proto, bool hub)
    {
        CUnitProto vehicleProto = proto as CUnitProto;
        if (vehicleProto == null)
        {
            CLog.Error("proto is not unit proto");
            return;
        }

        CProgressionElement progression = CGame.Instance.Player.ProgressionElement;
        // A missing progression counts as unseen, as in the tower panel.
        if (progression == null || progression.HasSeenVehicleProto(proto.Name) == false)
        {
            DisplayNameText.text = I2.Loc.LocalizationManager.CurrentLanguageCode == "en" ? "Unknown" : " 未知";
            DisplayNameText.color = (Color.red * 0.9f).WithAlpha(1f);
            DisplayNameText.outlineColor = (Color.red * 0.5f).WithAlpha(1f);
            DescriptionText.text = "???";
            DescriptionText.faceColor = Color.gray;

            // This branch calls SetVehicleValueText with no null check, so ValueText and ValueIcon
            // must be assigned for unseen vehicles.
            SetVehicleValueText(string.Empty);

            SeenContainer.SafeSetActive(false);
            UnseenContainer.SafeSetActive(true);

            SpawnVisual(vehicleProto, VehicleVisualAnchor, false, hub);
        }
        else
        {
            SeenContainer.SafeSetActive(true);
            UnseenContainer.SafeSetActive(false);

            SpawnVisual(vehicleProto, VehicleVisualAnchor, true, hub);

            // Without a value label the value step is skipped entirely, including
            // SetVehicleValueText.
            if (ValueText != null)
            {
                CLootTableProto lootTableProto = CGame.GameDB.GetProto<CLootTableProto>(vehicleProto.LootTable);
                if (lootTableProto != null)
                {
                    // A missing loot table and a missing currency reward both clear the value,
                    // which hides the icon.
                    CCurrency currency = lootTableProto.GenerateFirstCurrencyReward();
                    if (currency != null)
                    {
                        SetVehicleValueText("+" + currency.Amount.ToString());
                    }
                    else
                    {
                        SetVehicleValueText(string.Empty);
                    }
                }
                else
                {
                    SetVehicleValueText(string.Empty);
                }
            }

            base.PopulateInfo(proto, hub);
        }
    }

    private void SetVehicleValueText(string valueText)
    {
        ValueText.text = valueText;
        // The icon is shown only with non-empty text, such as +50, and is hidden when the text is
        // blank.
        ValueIcon.SetActive(string.IsNullOrEmpty(valueText) == false);
    }
}
