using System;

/// <summary>
/// XML definition of a tower or a vehicle: what it costs to place, its tower type and the pictures
/// and texts the hub and HUD show for it.
/// </summary>
[Serializable]
public class CUnitProto : CEntityProto
{
    public CCostProto Cost { get; set; }
    public eTowerType TowerType { get; set; }
    public string DescriptionLevel2 { get; set; }
    public string DescriptionLevel3 { get; set; }
    public string UIVisualPrefabName { get; set; }
    public string UIVisualPrefabNameUnseen { get; set; }

    /// <summary>
    /// Seconds between uses of the first ability, at the unit's base cooldown rate; 0 without one.
    /// </summary>
    public float CalculatePrimaryAbilityCooldown()
    {
        if (AbilityElementProto == null || AbilityElementProto.Abilities.Count == 0)
        {
            return 0f;
        }

        CAbilityProto abilityProto = CGame.GameDB.GetProto<CAbilityProto>(AbilityElementProto.Abilities[0].AbilityName);
        if (abilityProto == null)
        {
            return 0f;
        }

        float cooldownRate = StatElementProto != null ? StatElementProto.GetStatProtoBaseValue(typeof(CStatCooldownRateProto)) : 0f;
        return cooldownRate > 0f ? abilityProto.Cooldown / cooldownRate : abilityProto.Cooldown;
    }
}
