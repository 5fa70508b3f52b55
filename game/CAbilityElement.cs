/*
 * Keeps an entity's abilities, built from the proto's ability specs, and passes per-frame updates,
 * activation requests and state queries on to them. The constructor subscribes to the game-wide
 * entity-died event, so Cleanup must run to unsubscribe and to cancel every ability. When the
 * owner dies, abilities flagged OnDeath are activated. Each update skips everything while the
 * owner is dead; otherwise it updates each ability and then drops those marked Destroy.
 */
using System.Collections.Generic;

public class CAbilityElement : CElement
{
    public List<CAbility> Abilities = new List<CAbility>();

    public CAbilityElement(CAbilityElementProto proto, CEntity owner)
        : base(proto, owner)
    {
        // Cleanup removes this subscription; without it the global game would keep calling a
        // discarded element.
        CGame.Instance.EntityDiedHandler += OnEntityDied;
        for (int i = 0; i < proto.Abilities.Count; ++i)
        {
            var abilityProto = CGame.GameDB.GetProto<CAbilityProto>(proto.Abilities[i].AbilityName);
            // A spec whose name the database can't resolve is logged and skipped, so the list can
            // hold fewer abilities than the proto lists.
            if (abilityProto == null)
            {
                CLog.Error("bad ability proto {0} in ability spec", proto.Abilities[i].AbilityName);                
                continue;
            }
            AddAbility(abilityProto.Create(this));
        }
    }

    public override void Cleanup()
    {
        CGame.Instance.EntityDiedHandler -= OnEntityDied;
        for (int i = 0; i < Abilities.Count; ++i)
        {
            Abilities[i].Cancel();
        }
        base.Cleanup();
    }

    public void AddAbility(CAbility ability)
    {
        // The check is by reference, so adding the same instance twice keeps one entry.
        if (!Abilities.Contains(ability))
        {
            Abilities.Add(ability);
        }
    }

    public CAbilityElementProto GetProto() { return mProto as CAbilityElementProto; }

    public override void OnUpdate()
    {
        // While the owner is dead, no ability updates and destroyed ones are not pruned either.
        if (OwnerEntity.Dead)
        {
            return;
        }

        for (int i = 0; i < Abilities.Count; ++i)
        {
            Abilities[i].OnUpdate();
        }

        //remove destroyed abilities
        for (int i = Abilities.Count - 1; i >= 0; --i)
        {
            // The removal loop runs from the end, so RemoveAt only shifts entries that have
            // already been checked.
            if (Abilities[i].Destroy)
            {
                Abilities.RemoveAt(i);
            }
        }
    }

    public override void OnFixedUpdate()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            Abilities[i].OnFixedUpdate();
        }

        base.OnFixedUpdate();
    }

    public bool ActivateAbility(string name)
    {
        // Names match case-insensitively under the current culture, and Find returns the first
        // match, so if two abilities share a name only the first is activated; the result is that
        // ability's own Activate result, or false with a warning if none matches.
        CAbility currentAbility = Abilities.Find(item => string.Compare(item.GetProto().Name, name, System.StringComparison.CurrentCultureIgnoreCase) == 0);
        if (currentAbility != null)
        {
            return currentAbility.Activate();
        }
        CLog.Warn("couldn't find ability for {0}", name);
        return false;
    }

    public virtual void ActivateAllAbilities()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            // Activate's return value is ignored here, so abilities that refuse to start are not
            // reported.
            Abilities[i].Activate();
        }
    }

    public bool IsAnyAbilityInState(eAbilityState state)
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            if (Abilities[i].State == state)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsRunningHigherPriorityExclusiveAbility(int priority)
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            var ability = Abilities[i];
            // The comparison is >=, so an equal priority blocks too: asking with 5 while an
            // exclusive ability of priority 5 runs returns true.
            if (ability.GetProto().Exclusive
                && ability.GetProto().Priority >= priority
                && ability.IsRunning)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsRunningAbilityOfType<T>() where T : CAbility
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            var ability = Abilities[i];
            if (!ability.IsRunning)
            {
                continue;
            }

            // This is an exact type match, so a running subclass of T does not count.
            if (ability.GetType() == typeof(T))
            {
                return true;
            }
        }
        return false;
    }

    public void CancelAllAbilities()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            if (Abilities[i].IsRunning)
            {
                Abilities[i].Cancel();
            }
        }
    }

    public void CancelExclusiveAbilities()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            var ability = Abilities[i];
            if (ability.GetProto().Exclusive && ability.IsRunning)
            {
                ability.Cancel();
            }
        }
    }

    protected void OnEntityDied(CEntity entity)
    {
        // The handler is called for every entity death in the game; only the owner's death matters
        // here.
        if (entity != OwnerEntity)
        {
            return;
        }

        ActivateOnDeathAbilities();
    }

    private void ActivateOnDeathAbilities()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            if (Abilities[i].GetProto().AbilityFlags.Contains(eAbilityFlag.OnDeath))
            {
                Abilities[i].Activate();
            }
        }
    }

    //if any ability requests that we be untargetable..we should be
    public bool IsOwnerTargetable()
    {
        for (int i = 0; i < Abilities.Count; ++i)
        {
            // One running ability with the flag is enough to make the owner untargetable; with no
            // abilities the owner stays targetable.
            if (Abilities[i].IsRunning && Abilities[i].GetProto().MakesOwnerUntargetable)
            {
                return false;
            }
        }
        return true;
    }
}
