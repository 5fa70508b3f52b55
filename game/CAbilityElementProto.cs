/*
 * A serializable element proto that lists ability specs as AbilitySpec XML items. Create builds a
 * CAbilityElement from it, and Preload passes preloading on to each spec.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class CAbilityElementProto : CElementProto
{
    public CAbilityElementProto()
    {
        // The list starts out empty, so a proto with no specs still loops without error.
        Abilities = new List<CAbilitySpec>();
    }
    
    [XmlArrayItem("AbilitySpec")]
    public List<CAbilitySpec> Abilities { get; set; }

    public override CElement Create(CEntity owner)
    {
        return new CAbilityElement(this, owner);
    }

    public override void Preload()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            Abilities[i].Preload();
        }
    }
}
