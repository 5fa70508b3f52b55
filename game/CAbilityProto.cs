/*
 * Base data for abilities read through XmlSerializer; the XmlInclude list lets XML name each
 * listed subclass. It holds timing, targeting, stat, sound and effect settings, and Create builds
 * the runtime ability, which subclasses override to build their own type. The lookup helpers
 * filter the sound and effect lists by state and phase, and Preload loads every listed effect
 * resource.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
[XmlInclude(typeof(CAbilityFireProjectileProto))]
[XmlInclude(typeof(CAbilityFireBeamProto))]
[XmlInclude(typeof(CAbilityAdjustStatProto))]
[XmlInclude(typeof(CAbilityCombatProto))]
[XmlInclude(typeof(CAbilityVRPowerProto))]
[XmlInclude(typeof(CAbilityVRPowerBombardProto))]
[XmlInclude(typeof(CAbilityVRPowerMassTransitProto))]
[XmlInclude(typeof(CAbilityStunProto))]
[XmlInclude(typeof(CAbilityThrowProto))]
[XmlInclude(typeof(CAbilityHackedDebuffProto))]
[XmlInclude(typeof(CAbilityHackCreepProto))]
[XmlInclude(typeof(CAbilityMoveIdleHoverProto))]
public class CAbilityProto : CProtoData
{
    // This is used as a scratchpad when calling GetSoundInfos.
    private List<CAbilitySoundInfo> mSoundInfoScratchpad = new List<CAbilitySoundInfo>();

    public CAbilityProto()
        : base()
    {
        // These four collections start empty, so a proto built in code, or from XML that omits the
        // elements, has empty lists, not null.
        StatElementProto = new CStatElementProto();
        TargetFinders = new List<CTargetFinderProto>();
        AbilitySounds = new List<CAbilitySoundInfo>();
        AbilityEffects = new List<CAbilityFXInfo>();
    }

    public bool Exclusive
    {
        get;
        set;
    }

    public int Priority
    {
        get;
        set;
    }

    public float Cooldown
    {
        get;
        set;
    }

    public float CastTime
    {
        get;
        set;
    }

    public float Duration
    {
        get;
        set;
    }

    public bool Auto
    {
        get;
        set;
    }

    public float InitialCooldown
    {
        get;
        set;
    }

    public bool RequiresTarget
    {
        get;
        set;
    }

    public bool MustFaceTarget
    {
        get;
        set;
    }

    public int MaxIterations
    {
        get;
        set;
    }

    [XmlElement("StatElement")]
    public CStatElementProto StatElementProto
    {
        get;
        set;
    }

    /// <summary>
    /// XmlArrayItem names each child element of the list in the XML.
    /// </summary>
    [XmlArrayItem("Target")]
    public List<CTargetFinderProto> TargetFinders
    {
        get;
        set;
    }

    [XmlArrayItem("Sound")]
    public List<CAbilitySoundInfo> AbilitySounds
    {
        get;
        set;
    }

    [XmlArrayItem("Effect")]
    public List<CAbilityFXInfo> AbilityEffects
    {
        get;
        set;
    }

    [XmlArrayItem("Flag")]
    public List<eAbilityFlag> AbilityFlags
    {
        get;
        set;
    }

    public bool SuppressDamageEffects
    {
        get;
        set;
    }

    public eAbilityType AbilityType
    {
        get;
        set;
    }

    public bool MakesOwnerUntargetable
    {
        get;
        set;
    }

    public virtual CAbility Create(CAbilityElement owner) { return new CAbility(this, owner); }

    /// <summary>
    /// Returns the shared scratchpad, so each call overwrites the previous result; callers must use
    /// it before calling again. No match gives an empty list.
    /// </summary>
    public List<CAbilitySoundInfo> GetSoundInfos(eAbilityState state, eAbilityStatePhase phase)
    {
        mSoundInfoScratchpad.Clear();

        for (int i = 0; i < AbilitySounds.Count; i++)
        {
            if (AbilitySounds[i].AbilityState == state && AbilitySounds[i].StatePhase == phase)
            {
                mSoundInfoScratchpad.Add(AbilitySounds[i]);
            }
        }

        return mSoundInfoScratchpad;
    }

    /// <summary>
    /// Only the first entry matching both state and phase is returned; null when none matches.
    /// </summary>
    public CAbilityFXInfo GetEffectInfo(eAbilityState state, eAbilityStatePhase phase)
    {
        for (int i = 0; i < AbilityEffects.Count; i++)
        {
            if (AbilityEffects[i].AbilityState == state && AbilityEffects[i].StatePhase == phase)
            {
                return AbilityEffects[i];
            }
        }

        return null;
    }

    public string GetEffectName(eAbilityState state, eAbilityStatePhase phase)
    {
        CAbilityFXInfo info = GetEffectInfo(state, phase);

        if (info != null)
        {
            return info.EffectName;
        }

        return null;
    }

    /// <summary>
    /// Loads every effect name in AbilityEffects through CResourceCache.
    /// </summary>
    public override void Preload()
    {
        for (int i = 0; i < AbilityEffects.Count; i++)
        {
            CResourceCache.Load(AbilityEffects[i].EffectName);
        }
    }
}
