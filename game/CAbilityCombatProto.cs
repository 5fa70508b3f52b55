/// <summary>
/// Serializable ability data adding a tick count; Create builds a CAbilityCombat.
/// </summary>
[System.Serializable]
public class CAbilityCombatProto : CAbilityProto {
    public int NumTicks { get; set; }
    public override CAbility Create(CAbilityElement ownerElement) {
        return new CAbilityCombat(this, ownerElement); 
    }
}
