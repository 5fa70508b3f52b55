/*
 * Resolves one hit from an attacker against a target using stat sets. Each instance holds its own
 * stat element, built from the source's stats or from another instance's. Other stat elements can
 * be merged into it before it is applied. Apply reads power, lowers it by the target's damage
 * reduction, lets a shield absorb it, reduces it by armor, takes the rest from health and finally
 * notifies the target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//====================================
//  CCombat
//====================================

public class CCombat
{
	public ICombatParticipant         Source    { get; protected set; }
	public CStatElement               StatElement{ get; protected set; }
	public bool						  SuppressDamageEffects { get; set; }

	//=========================================
	//  Constructor and Copy constructor.
	//=========================================

	public CCombat(ICombatParticipant source)
	{
		Source     = source;
		StatElement= new CStatElement(source.GetStatElement());
	}

	public CCombat(CCombat other)
	{
		Source     = other.Source;
		SuppressDamageEffects = other.SuppressDamageEffects;
		StatElement= new CStatElement(other.StatElement);
	}

	//=========================================
	//  Combination
	//=========================================

	public void Combine(CCombat otherCombat)
	{
		CombineStats(otherCombat.StatElement);
	}

	/// <summary>
	/// Runs in two passes. First, stats held by both sides are merged through ApplyOtherStat. Then
	/// stats held only by the other element are added, but only when their prototype's operator is
	/// Set, and they are created fresh from that prototype.
	/// </summary>
	public void CombineStats(CStatElement otherStatElement)
	{
		if (otherStatElement==null)
		{
			return;
		}
		List<CStat> otherStats = otherStatElement.Stats;

		for (int i=0; i<StatElement.Stats.Count; i++)
		{
			CStat stat  = StatElement.Stats[i];
			Type  statType= stat.GetType();
			CStat otherStat=otherStatElement.GetStat(statType);

			if (otherStat!=null)
			{
				stat.ApplyOtherStat(otherStat);
			}
		}

		for (int i=0; i<otherStats.Count; i++)
		{
			CStat stat = StatElement.GetStat(otherStats[i].GetType());

			if (stat==null && otherStats[i].Proto.Operator==eStatApplyOperator.Set)
			{
				CStat realstat = otherStats[i].Proto.Create(null);
				StatElement.Stats.Add(realstat);
			}
		}
	}

	//=========================================
	//  Application
	//=========================================

	public void Apply(ICombatParticipant target)
	{
		// With NoDamage set, the target is not even notified through OnDamaged.
		if (GameSettings.Instance.IsSet(eGameSetting.NoDamage))
		{
			return;
		}

		if (target==null)
		{
			return;
		}

		float power     = StatElement.GetStatValue<CStatPower>();
		CStatElement targetStats= target.GetStatElement();
		// Example: power 10 against a damage reduction of 0.3 leaves 7. The clamp turns any
		// reduction above 1 into zero power.
		float drnPercent= targetStats.GetStatValue<CStatDamageReduction>();

		// damage reduction comes first, becasue it's pre-mitigation, as opposed to post-mitigation.
		power           *= Mathf.Clamp01(1f - drnPercent);

		float powerToDeal= power;
		float shieldsTaken=0;


		CStatShields shields = targetStats.GetStat<CStatShields>();
		// One shield absorbs the whole hit whatever its size, which makes the armor and health
		// steps below do nothing.
		if (powerToDeal>0 && shields!=null && shields>0)
		{
			// if the target has any shields, consume one and set the powerToDeal to 0.
			shieldsTaken = 1;
			shields.AdjustValue(-shieldsTaken, false);
			powerToDeal = 0;
		}

		CStatArmor armor = targetStats.GetStat<CStatArmor>();
		if (armor!=null && powerToDeal>0 && armor!=null && armor.Value!=0)
		{
			float PenPercent     = 1f;
			PenPercent  *= 1f - StatElement.GetStatValue<CStatArmorPiercing>();
			// Example: armor 0.5 with piercing 0.4 gives 0.6 × 0.5 = 0.3, so 7 becomes 4.9.
			powerToDeal *= 1f - (PenPercent * armor);
		}


		if (powerToDeal>0)
		{
			CStatHealth health  =targetStats.GetStat<CStatHealth>();
			if (health != null)
			{
				health.AdjustValue(-powerToDeal, false);
			}
		}

		// This is reached even when nothing got through, in which case it passes zero damage.
		target.OnDamaged(this, powerToDeal, shieldsTaken);
	}
}
