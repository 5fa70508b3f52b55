/*
 * Tracks a player's progress across maps and keeps the stat containers it adjusts.
 * CProgressionElementProto carries medal tiers and per-level info read from XML.
 * CProgressionElement keeps a per-map progress dictionary keyed by map name, whose entries are
 * created on demand by GetMapProgress after the name is checked against the game DB. Medals,
 * unlocks, endless scores, seen units and the player level are all derived from that dictionary
 * and the proto, and profile saves follow each recorded improvement. Leveling swaps a
 * stat-calculation handler on the owner's CStatElement, which finds stats by concrete type
 * (cached) or by proto type (scanned).
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using GALBENIX;
using UnityEngine;

#region Progression

#region Progression Prototypes

/// <summary>
/// One medal tier: a run earns it when health lost is at or below MaxHealthLost, and CurrencyBonus
/// is the reward looked up for that medal.
/// </summary>
[Serializable]
public class CMedalInfo
{
    public eMedal Medal;
    public int MaxHealthLost;
    public CCurrency CurrencyBonus;
}

/// <summary>
/// level info can either be the stat info hooked up to a stat element, or the cost of upgrading to the next level
/// </summary>
[Serializable]
public class CLevelInfo
{
    public uint Level;  // which level this info is for
    public CCostProto UpgradeCost;
    public CStatElementProto StatElement;
}

[Serializable]
public class CProgressionElementProto : CElementProto
{
    /// <summary>
    /// With XmlElement on a list, each MedalInfo and LevelInfo element appears directly inside the
    /// proto's element, with no wrapping list element.
    /// </summary>
    [XmlElement("MedalInfo")]
    public List<CMedalInfo> MedalInfos { get; set; }

    [XmlElement("LevelInfo")]
    public List<CLevelInfo> LevelInfos { get; set; }

    public override CElement Create(CEntity owner)
    {
        return new CProgressionElement(this, owner);
    }

    /// <summary>
    /// Picks the tier with the smallest MaxHealthLost that still covers healthLost, whatever the
    /// list order. Example with tiers at 10, 50 and 100 and healthLost 30: the 10 tier fails, the
    /// 50 tier passes and becomes the cap, and the 100 tier passes the first test but is not below
    /// 50, so the 50 tier wins. Returns None when healthLost exceeds every tier; a tier at 100000
    /// or more never qualifies because the comparison with the starting cap is strict.
    /// </summary>
    public eMedal GetMedalForHealthLost(float healthLost)
    {
        int maxHealthLost = 100000;
        eMedal medal = eMedal.None;

        for (int i = 0; i < MedalInfos.Count; i++)
        {
            if (healthLost <= MedalInfos[i].MaxHealthLost && maxHealthLost > MedalInfos[i].MaxHealthLost)
            {
                medal = MedalInfos[i].Medal;
                maxHealthLost = MedalInfos[i].MaxHealthLost;
            }
        }
        return medal;
    }

    /// <summary>
    /// Builds a new CCurrency from the first tier whose medal matches; when none does, as with None
    /// unless a tier lists it, the result is zero Credits.
    /// </summary>
    public CCurrency GetMedalCurrencyBonus(eMedal medal)
    {
        for (int i = 0; i < MedalInfos.Count; i++)
        {
            if (MedalInfos[i].Medal == medal)
            {
                return new CCurrency(MedalInfos[i].CurrencyBonus);
            }
        }
        return new CCurrency(eCurrencyType.Credits, 0);
    }
}

#endregion // Progression Prototypes

#region Progression Elements

/// <summary>
/// This element keeps track of data related to progression through the game. 
/// </summary>
public class CProgressionElement : CElement
{
    /// <summary>
    /// GetMapProgress has already stored the Map1 entry, so the assignment re-stores the same
    /// object; Map1 starts unlocked with its unlock visuals marked as seen.
    /// </summary>
    public CProgressionElement(CProgressionElementProto proto, CEntity owner) : base(proto, owner)
    {
        CMapProgress baseMapProgress = GetMapProgress("Map1");
        baseMapProgress.Unlocked = true;
        baseMapProgress.SawUnlockMapHubVisuals = true;
        mMapProgress["Map1"] = baseMapProgress;

        Level = 1;
        SawGameWinPanel = false;
    }

    /// <summary>
    /// Starts at 1 and is changed only by LevelUp here.
    /// </summary>
    public uint Level { get; protected set; }
    //MapName -> MapProgress
    protected Dictionary<string, CMapProgress> mMapProgress = new Dictionary<string, CMapProgress>();

    public bool SawGameWinPanel { get; set; }

    public CProgressionElementProto GetProto()
    {
        return mProto as CProgressionElementProto;
    }

    /// <summary>
    /// Record layout: entry count, then each map name followed by that entry's own data, then
    /// SawGameWinPanel. Load reads in this exact order, so any change here must be mirrored there.
    /// </summary>
    public void Save(ES2Writer writer)
    {
        writer.Write(mMapProgress.Count);
        foreach (KeyValuePair<string, CMapProgress> kvp in mMapProgress)
        {
            writer.Write(kvp.Key);
            kvp.Value.Save(writer);
        }
        writer.Write(SawGameWinPanel);
    }

    public void Load(ES2Reader reader, int version)
    {
        // Entries are rebuilt through GetMapProgress, so names without a map proto in the game DB
        // come back null; their saved fields are read into a dropped entry. Load also wipes the
        // Map1 unlock made in the constructor, so it must come from the saved data.
        mMapProgress.Clear();
        int mapProgressCount = reader.Read<int>();
        for (int i = 0; i < mapProgressCount; i++)
        {
            string mapName = reader.Read<string>();
            CMapProgress mapProgress = GetMapProgress(mapName);
            if (mapProgress == null)
            {
                mapProgress = new CMapProgress();
            }
            // The entry is read even when it will be dropped, so the reader stays aligned with the
            // next saved name.
            mapProgress.Load(reader, version);
        }

        // Saves older than version 4 carry no flag, so SawGameWinPanel keeps its current value.
        if (version >= 4)
        {
            SawGameWinPanel = reader.Read<bool>();
        }
    }

    public override void OnUpdate()
    {
    }

    /// <summary>
    /// Querying a valid name creates a locked, medal-less entry as a side effect; unknown names log
    /// an error and yield None.
    /// </summary>
    public eMedal GetMedalForMapProtoName(string mapName)
    {
        CMapProgress mapProgress = GetMapProgress(mapName);
        if (mapProgress != null)
        {
            return mapProgress.Medal;
        }
        return eMedal.None;
    }

    /// <summary>
    /// Every lookup of a valid name leaves an entry in the dictionary, which Save then writes and
    /// the iterating methods below visit. Unknown names log an error and return null without
    /// touching the dictionary.
    /// </summary>
    public CMapProgress GetMapProgress(string mapName)
    {
        CMapProto mapProto = CGame.GameDB.GetProto<CMapProto>(mapName);
        if (mapProto == null)
        {
            CLog.Error("no map proto for {0}", mapName);
            return null;
        }

        CMapProgress mapProgress = null;
        if (!mMapProgress.TryGetValue(mapName, out mapProgress))
        {
            mapProgress = new CMapProgress();
            mapProgress.MapProtoName = mapName;
            mapProgress.Unlocked = false;
            mapProgress.Medal = eMedal.None;
            mMapProgress[mapName] = mapProgress;
        }
        return mapProgress;
    }

    public void UnlockMap(string mapName)
    {
        // Repeated calls on an unlocked map change nothing and do not save.
        CMapProgress mapProgress = GetMapProgress(mapName);
        if (mapProgress == null)
        {
            return;
        }

        // if already unlocked, do nothing
        if (!mapProgress.Unlocked)
        {
            mapProgress.Unlocked = true;
            // Clearing the flag lets the hub show the unlock for this map.
            mapProgress.SawUnlockMapHubVisuals = false;
            CGame.Instance.SaveProfile();
        }
    }

    /// <summary>
    /// Returns the first unlocked map, in the dictionary's enumeration order, whose first
    /// UnlockMaps target has an entry that is still locked. Maps without an unlock list, or whose
    /// first target has no entry yet, are skipped; null when nothing qualifies.
    /// </summary>
    public string GetHighestUnlockedMapName()
    {
        foreach (KeyValuePair<string, CMapProgress> kvp in mMapProgress)
        {
            if (!kvp.Value.Unlocked)
                continue;

            CMapProto mapProto = CGame.GameDB.GetProto<CMapProto>(kvp.Value.MapProtoName);
            if (mapProto == null || mapProto.UnlockMaps == null || mapProto.UnlockMaps.Count == 0)
                continue;

            CMapProgress unlockedMap = null;
            if (mMapProgress.TryGetValue(mapProto.UnlockMaps[0], out unlockedMap) && !unlockedMap.Unlocked)
                return kvp.Value.MapProtoName;
        }
        return null;
    }

    /// <summary>
    /// True when any tracked map flagged WinGame holds a medal other than None.
    /// </summary>
    public bool WonTheGame()
    {
        foreach (KeyValuePair<string, CMapProgress> kvp in mMapProgress)
        {
            CMapProto mapProto = CGame.GameDB.GetProto<CMapProto>(kvp.Value.MapProtoName);
            if (mapProto.MapFlags.Contains(eMapFlag.WinGame) && kvp.Value.Medal != eMedal.None)
                return true;
        }
        return false;
    }

    /// <summary>
    /// A vehicle counts as seen when an unlocked map lists it in NewVehicleProtos; for a boss
    /// entity proto that map must also be medaled. Names with no entity proto skip the boss rule.
    /// </summary>
    public bool HasSeenVehicleProto(string protoName)
    {
        if (String.IsNullOrEmpty(protoName))
            return false;

        CEntityProto entityProto = CGame.GameDB.GetProto<CEntityProto>(protoName);

        foreach (KeyValuePair<string, CMapProgress> kvp in mMapProgress)
        {
            if (!kvp.Value.Unlocked)
                continue;

            if (entityProto != null && entityProto.EntityFlags.Contains(eEntityFlag.Boss))
            {
                // if it's a boss, it must be medaled on the map it's on to count as seen
                if (kvp.Value.Medal == eMedal.None)
                    continue;
            }

            CMapProto mapProto = CGame.GameDB.GetProto<CMapProto>(kvp.Value.MapProtoName);
            if (mapProto.NewVehicleProtos.Contains(protoName))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A tower counts as seen when any unlocked map lists it in TowerProtos.
    /// </summary>
    public bool HasSeenTowerProto(string protoName)
    {
        if (String.IsNullOrEmpty(protoName))
            return false;

        foreach (KeyValuePair<string, CMapProgress> kvp in mMapProgress)
        {
            if (!kvp.Value.Unlocked)
                continue;

            CMapProto mapProto = CGame.GameDB.GetProto<CMapProto>(kvp.Value.MapProtoName);
            if (mapProto.TowerProtos.Contains(protoName))
                return true;
        }
        return false;
    }

    public bool GrantMedal(string mapName, float healthLost)
    {
        CMapProgress mapProgress = GetMapProgress(mapName);
        if (mapProgress == null)
        {
            return false;
        }

        eMedal medal = GetProto().GetMedalForHealthLost(healthLost);
        // Compares underlying enum values, so only a medal ranked higher than the stored one
        // replaces it. The HUD is told about every medal earned, with newMedal false when the
        // stored one stays.
        bool newMedal = medal > mapProgress.Medal;
        UIHUDController.Instance.OnMedalAwarded(medal, newMedal);
        if (newMedal)
        {
            mapProgress.Medal = medal;
            mapProgress.SawMedalHubVisuals = false;
            // On an improvement the medal visuals are reset for the hub while unlock visuals are
            // marked seen, then the profile is saved; the method returns true only in this case.
            mapProgress.SawUnlockMapHubVisuals = true;
            CGame.Instance.SaveProfile();
            return true;
        }
        else
        {
            return false;
        }
    }

    public void OnEndlessMapCompleted(CMap map)
    {
        CMapProgress mapProgress = GetMapProgress(map.Proto.Name);
        if (mapProgress == null)
        {
            return;
        }

        // The HUD is always notified, but the profile is saved only when the score beats the
        // stored best.
        int score = CalculateEndlessScore(map);
        bool newRecord = score > mapProgress.HighestEndlessScore;
        if (newRecord)
        {
            mapProgress.HighestEndlessScore = score;
            CGame.Instance.SaveProfile();
        }

        UIHUDController.Instance.OnEndlessCompleted(score, newRecord);
    }

    /// <summary>
    /// Progress is worth 1,000,000 per round plus the reached fraction of a round's waves, plus
    /// 10,000 per second finished under par, where par is waves reached times EndlessWaveParTime.
    /// Example: round 2, wave 5 of 10, 30 s per wave, 700 s elapsed gives par 750, progress
    /// 2,500,000 and bonus 500,000, so 3,000,000. Slower than par adds nothing because of
    /// Mathf.Max, and the total is truncated to int.
    /// </summary>
    public static int CalculateEndlessScore(CMap map)
    {
        int roundNum = map.CurrentRoundIndex;
        int waveNum = map.CurrentWaveIndex;
        int waveCount = map.Proto.Waves.Count;
        float parTime = (roundNum * waveCount + waveNum) * map.Proto.EndlessWaveParTime;
        return (int)((roundNum + (float)waveNum / (float)waveCount) * 1000000 + Mathf.Max(0f, parTime - map.ElapsedTime) * 10000);
    }

    public bool IsMapUnlocked(string mapName)
    {
        // False for unknown names; a valid name gets a locked entry created if it had none.
        CMapProgress mapProgress = GetMapProgress(mapName);
        if (mapProgress != null)
            return mapProgress.Unlocked;
        return false;
    }

    /// <summary>
    /// One value per tracked map, so unmedaled maps contribute None and repeated medals are kept.
    /// </summary>
    public List<eMedal> GetAllEarnedMedals()
    {
        List<eMedal> medals = new List<eMedal>();
        foreach (KeyValuePair<string, CMapProgress> kvp in mMapProgress)
        {
            medals.Add(kvp.Value.Medal);
        }
        return medals;
    }

    public CCurrency GetTotalMedalCurrencyBonus()
    {
        // Sums the bonus of every tracked map's medal through CCurrency's + operator; None entries
        // add zero Credits unless a tier lists None.
        CCurrency bonus = new CCurrency(eCurrencyType.Credits, 0);

        GetAllEarnedMedals().ForEach(delegate(eMedal medal)
        {
            bonus += GetProto().GetMedalCurrencyBonus(medal);
        });

        return bonus;
    }

    //Leveling up

    public bool CanLevelUp()
    {
        // The maximum is the highest Level in LevelInfos, so an empty list gives 0 and leveling is
        // never allowed.
        return Level < GetMaxLevel();
    }

    /// <summary>
    /// The cost sits on the entry for the next level, not the current one. Returns null at max
    /// level, when no entry for the next level exists (logged), or when its cost is not a currency
    /// cost.
    /// </summary>
    public CCostCurrencyProto GetLevelUpCost()
    {
        if (!CanLevelUp())
            return null;

        for (int i = 0; i < GetProto().LevelInfos.Count; i++)
        {
            if (GetProto().LevelInfos[i].Level == Level + 1)
                return GetProto().LevelInfos[i].UpgradeCost as CCostCurrencyProto;
        }

        CLog.Error("something went wrong computing level up cost");

        return null;
    }

    /// <summary>
    /// Takes the largest Level, so entries may be listed out of order or with gaps.
    /// </summary>
    public uint GetMaxLevel()
    {
        uint maxLevel = 0;
        for (int i = 0; i < GetProto().LevelInfos.Count; i++)
        {
            maxLevel = Math.Max(maxLevel, GetProto().LevelInfos[i].Level);
        }

        return maxLevel;
    }

    /// <summary>
    /// First entry whose Level equals the current level, or null.
    /// </summary>
    private CLevelInfo GetCurrentLevelInfo()
    {
        for (int i = 0; i < GetProto().LevelInfos.Count; i++)
        {
            if (GetProto().LevelInfos[i].Level == Level)
                return GetProto().LevelInfos[i];
        }
        return null;
    }

    public bool LevelUp()
    {
        if (!CanLevelUp())
            return false;

        // Expects LevelInfos entries for both the current and the next level. The current level's
        // handlers are removed before Level changes, because afterwards GetCurrentLevelInfo would
        // report the new level's stats instead.
        CLevelInfo level = GetCurrentLevelInfo();
        
        //Remove delegates, this new level can overwrite them
        if (level.StatElement != null)
        {
            for (int i = 0; i < level.StatElement.StatProtos.Count; i++)
            {
                // Matching is by stat proto type on the owner's stat element; a missing stat only
                // logs a warning.
                OwnerEntity.StatElement.RemoveCalculateDelegate(
                    level.StatElement.StatProtos[i].GetType(), 
                    OnStatCalculateMultiplierDelegate);
            }
        }

        //Set new level & level info
        Level++;
        level = GetCurrentLevelInfo();

        //Add delegates, stats are only added to player's StatElement
        //so that we can easily find it and modify it
        if (level.StatElement != null)
        {
            for (int i = 0; i < level.StatElement.StatProtos.Count; i++)
            {
                // The same handler method is attached for every stat; it reads the current level
                // info on each call, so only the set of stats it is attached to changes between
                // levels.
                OwnerEntity.StatElement.AddCalculateDelegate(
                    level.StatElement.StatProtos[i].GetType(), 
                    OnStatCalculateMultiplierDelegate);
            }
        }
        
        return true;
    }

    //This delegate will be called whenever stats are updated on the
    //player's StatElement.  Because these stats are not used anywhere else,
    //we can safely modify them
    private void OnStatCalculateMultiplierDelegate(Type statProtoType, ref float multiplier)
    {
        // Looks up the current level's proto for the stat being calculated. Add adds BaseValue and
        // Multiply scales by it, so a multiplier of 1 becomes 1.2 with Add 0.2 or 1.5 with
        // Multiply 1.5; other operators leave it unchanged.
        CLevelInfo level = GetCurrentLevelInfo();
        CStatProto statProto = level.StatElement.GetStatProto(statProtoType);
        if (statProto != null)
        {
            switch (statProto.Operator)
            {
                case eStatApplyOperator.Add:
                    multiplier += statProto.BaseValue;
                    break;
                case eStatApplyOperator.Multiply:
                    multiplier *= statProto.BaseValue;
                    break;
            }
        }
    }

    /// <summary>
    /// Sums the first currency amount of every level entry up to and including the current level,
    /// ignoring entries without a currency cost. Example: level 2 costs 100 and level 3 costs 250,
    /// so at Level 3 the result is 350.
    /// </summary>
    public uint GetCostOfCurrentUpgrades()
    {
        uint cost = 0;
        for (int i = 0; i < GetProto().LevelInfos.Count; i++)
        {
            CLevelInfo levelInfo = GetProto().LevelInfos[i];
            if (levelInfo.Level > Level)
                continue;

            CCostCurrencyProto costProto = levelInfo.UpgradeCost as CCostCurrencyProto;
            if (costProto == null || costProto.Currencies == null || costProto.Currencies.Count == 0)
                continue;

            cost += costProto.Currencies[0].Amount;
        }
        return cost;
    }
}

#endregion // Progression Elements
#endregion // Progression

#region Stats

/// <summary>
/// Stats are built from the proto in list order; lookups by concrete CStat type are cached, and
/// lookups by proto type rescan the list each time.
/// </summary>
public class CStatElement : CElement
{
    public List<CStat> Stats = new List<CStat>();
    private Dictionary<Type, CStat> mCachedStats = new Dictionary<Type, CStat>();

    public CStatElement(CStatElementProto proto, CEntity owner)
        : base(proto, owner)
    {
        if (proto != null)
        {
            for (int i = 0; i < proto.StatProtos.Count; i++)
            {
                Stats.Add(proto.StatProtos[i].Create(this));
            }
        }
    }

    /// <summary>
    /// Creates fresh stats from each source stat's proto and copies its base and current values;
    /// the copy has no proto and no owner.
    /// </summary>
    public CStatElement(CStatElement other)
        : base(null, null)
    {
        if (other != null)
        {
            for (int i = 0; i < other.Stats.Count; i++)
            {
                CStat otherStat = other.Stats[i];
                CStat stat = otherStat.Proto.Create(this);
                stat.SetBaseValue(otherStat.BaseValue);
                stat.SetValue(otherStat.Value, false);
                Stats.Add(stat);
            }
        }
    }

    public CStatElementProto GetProto()
    {
        return mProto as CStatElementProto;
    }

    public override void OnUpdate()
    {
        for (int i = 0; i < Stats.Count; i++)
        {
            Stats[i].OnUpdate();
        }
    }

    public T GetStat<T>() where T : CStat
    {
        return GetStat(typeof(T)) as T;
    }

    public CStat GetStatByProto<T>() where T : CStatProto
    {
        return GetStatByProto(typeof(T));
    }

    /// <summary>
    /// Needs an exact type match, so a derived proto type does not match its base.
    /// </summary>
    public CStat GetStatByProto(Type protoStatType)
    {
        for (int i = 0; i < Stats.Count; i++)
        {
            if (Stats[i].Proto.GetType() == protoStatType)
                return Stats[i];
        }
        return null;
    }

    /// <summary>
    /// Only hits are cached; misses rescan on every call. Cached entries are kept for the element's
    /// lifetime, so each type resolves to the stat found at its first successful lookup.
    /// </summary>
    public CStat GetStat(Type statType)
    {
        CStat cachedStat;
        if (mCachedStats.TryGetValue(statType, out cachedStat))
            return cachedStat;

        for (int i = 0; i < Stats.Count; i++)
        {
            if (Stats[i].GetType() == statType)
            {
                cachedStat = Stats[i];
                break;
            }
        }

        if (cachedStat != null)
        {
            mCachedStats[statType] = cachedStat;
            return cachedStat;
        }

        return null;
    }

    /// <summary>
    /// Returns 0 when the stat is missing, which looks the same as a real zero value; the two
    /// methods below follow the same rule.
    /// </summary>
    public float GetStatValue<T>() where T : CStat
    {
        CStat stat = GetStat<T>();
        if (stat != null)
        {
            return stat.Value;
        }
        return 0;
    }

    public float GetStatBaseValue<T>() where T : CStat
    {
        CStat stat = GetStat<T>();
        if (stat != null)
        {
            return stat.BaseValue;
        }
        return 0;
    }

    public float GetStatFraction<T>() where T : CStat
    {
        CStat stat = GetStat<T>();
        if (stat != null)
        {
            return stat.GetFraction();
        }
        return 0;
    }

    //This adds an event listener to a stat.  When the stat calculates its value,
    //it will use any delegates provided to change its final value
    public bool AddCalculateDelegate(Type statProtoType, CStat.OnStatCalculateMultiplierDelegate del)
    {
        CStat stat = GetStatByProto(statProtoType);
        if (stat == null)
        {
            CLog.Warn("stat to adjust of type {0} not found on stat element", statProtoType);
            return false;
        }

        // Ordinary multicast subscription, so adding the same delegate twice makes it run twice;
        // each removal drops one occurrence.
        stat.StatCalculateMultiplierHandler += del;

        return true;
    }

    public bool RemoveCalculateDelegate(Type statProtoType, CStat.OnStatCalculateMultiplierDelegate del)
    {
        CStat stat = GetStatByProto(statProtoType);
        if (stat == null)
        {
            CLog.Warn("stat to adjust of type {0} not found on stat element", statProtoType);
            return false;
        }

        stat.StatCalculateMultiplierHandler -= del;

        return true;
    }
}

[Serializable]
public class CStatElementProto : CElementProto
{
    public CStatElementProto()
    {
        // Creating the list here lets code iterate StatProtos even when the XML has no Stat
        // elements.
        StatProtos = new List<CStatProto>();
    }

    [XmlElement("Stat")]
    public List<CStatProto> StatProtos { get; set; }

    public override CElement Create(CEntity owner)
    {
        return new CStatElement(this, owner);
    }

    /// <summary>
    /// 0 when no proto of that exact type is listed.
    /// </summary>
    public float GetStatProtoBaseValue(Type statProtoType)
    {
        CStatProto statProto = GetStatProto(statProtoType);
        if (statProto != null)
            return statProto.BaseValue;
        return 0;
    }

    //This is used to return a stat proto from 
    //a list of proto so that a new stat element can be
    //created with these stats
    public CStatProto GetStatProto(Type statProtoType)
    {
        for (int i = 0; i < StatProtos.Count; i++)
        {
            if (StatProtos[i].GetType() == statProtoType)
                return StatProtos[i];
        }

        return null;
    }
}

#endregion // Stats

#region Entity
/// <summary>
/// Compares entity flags by plain equality and hashes them by their integer value.
/// </summary>
internal class EntityFlagComparer : IEqualityComparer<eEntityFlag>
{
    #region IEqualityComparer<eEntityFlag> Members
    public bool Equals(eEntityFlag x, eEntityFlag y)
    {
        return x == y;
    }

    public int GetHashCode(eEntityFlag flag)
    {
        return (int)flag;
    }
    #endregion
}
#endregion
