/*
 * The player entity: it owns the currency list, the hacker drones and the VR power flag, and it
 * reacts to the current map's events. Starting a map resets state, grants starting currency,
 * spawns drones and subscribes to the map's state and endless-round events. A win unlocks maps and
 * grants a medal, an endless loss records the result, and finishing or resetting a map cancels
 * abilities. Hacking sends an idle drone at a unit and lowers the drone count until DroneReturned
 * raises it again. Save and Load hand off to the progression element.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class CPlayer : CEntity, ICurrencyOwner, ISaveable
{
    protected List<CCurrency> mCurrencies = new List<CCurrency>();
    private List<CEntity> mDrones = new List<CEntity>();

    public CPlayer(CPlayerProto proto)
        : base(proto)
    {
        // This runs after the base constructor, and Reset reads StatElement, so that element is
        // expected to exist by then.
        Reset();
    }

    public List<CCurrency> Currencies { get { return mCurrencies; } }
    public bool UsingVRPower { get; set; }
    public bool BlockPlacement { get; set; }
    public int NumDronesRemaining { get; set; }

    public CPlayerProto GetProto() { return mProto as CPlayerProto; }

    public override void Reset()
    {
        UsingVRPower = false;
        NumDronesRemaining = 0;
        mDrones.Clear();
        StatElement.GetStat<CStatHealth>().Reset();
        StatElement.GetStat<CStatEnergy>().Reset();
        base.Reset();
    }

    public void Save(ES2Writer writer)
    {
        ProgressionElement.Save(writer);
    }

    public void Load(ES2Reader reader, int version)
    {
        ProgressionElement.Load(reader, version);
    }

    public override void OnUpdate()
    {
        UpdateVRPower();
        base.OnUpdate();
    }

    //true if the map started successfully
    public bool OnStartMap(CMap map)
    {
        Reset();
        AddStartingCurrency();
        SetupDrones(map.GetDroneCount());
        // Unsubscribing first (removing a delegate that isn't attached does nothing) keeps a
        // repeated start from attaching the handlers twice.
        OnClearMap(map);
        map.MapChangeStateHandler += OnMapStateChange;
        map.EndlessRoundCompletedHandler += OnEndlessRoundCompleted;
        return true;
    }

    //true if the map cleared successfully.
    public bool OnClearMap(CMap map)
    {
        map.MapChangeStateHandler -= OnMapStateChange;
        map.EndlessRoundCompletedHandler -= OnEndlessRoundCompleted;
        return true;
    }

    public void OnMapStateChange(CMap map, eMapState previousState)
    {
        if (map.State == eMapState.Won)
        {
            for (int i = 0; i < map.Proto.UnlockMaps.Count; ++i)
            {
                ProgressionElement.UnlockMap(map.Proto.UnlockMaps[i]);
            }
            // The medal is chosen from the health deficit, so how much health was lost decides
            // which medal is granted.
            ProgressionElement.GrantMedal(map.Proto.Name, GetHealthDeficit());
        }
        else if (map.State == eMapState.Lost && map.Endless)
        {
            ProgressionElement.OnEndlessMapCompleted(map);
        }
        else if (map.State == eMapState.NotStarted)
        {
            AbilityElement.CancelAllAbilities();
        }

        // Won and Lost both cancel abilities here; NotStarted cancels them in the branch above.
        if (map.State == eMapState.Won || map.State == eMapState.Lost)
        {
            AbilityElement.CancelAllAbilities();
        }
    }

    public void OnEndlessRoundCompleted(CMap map)
    {
        var count = map.GetDroneCount();
        // Drones are refilled up to the map's count and never beyond it: with a count of 5, 2
        // remaining and a replenish value of 4, min(4, 3) gives 3 drones. When remaining is
        // already at or above the count, the result is 0 or less and none spawn.
        var droneReplenishCount = System.Math.Min(map.Proto.EndlessRoundDroneReplenishCount, count - NumDronesRemaining);
        if (droneReplenishCount > 0)
        {
            SetupDrones(droneReplenishCount);
        }
    }

    private void SetupDrones(int count)
    {
        if (count <= 0)
        {
            return;
        }
        var screenCenter = CameraManager.Instance.GetCameraRootObject(eCameraType.Primary).transform.position;
        for (int i = 0; i < count; ++i)
        {
            // The offset is a random point within radius 3, shifted 10 right and 1.2 up; y is then
            // scaled by 0.4 and x is flipped half the time, so drones appear on either side of the
            // camera root, around x ±10.
            var offsetPos = (3f * UnityEngine.Random.insideUnitSphere) + (Vector3.right * 10f) + (Vector3.up * 1.2f);
            offsetPos.y *= .4f;
            if (UnityEngine.Random.Range(0f, 1f) < .5f)
                offsetPos.x *= -1f;

            var pos = screenCenter + offsetPos;
            var drone = CGame.Instance.SpawnEntity("DroneHacker", pos, Quaternion.identity, null, 0);
            mDrones.Add(drone);
            // Each spawned drone counts as available for hacking.
            ++NumDronesRemaining;
        }
    }

    public void ActivateVRPower()
    {
        if (UsingVRPower)
        {
            return;
        }
        // VR power can only start while a map is loaded and not yet finished.
        if (CGame.Instance.CurrentMap == null || CGame.Instance.CurrentMap.IsFinished)
        {
            return;
        }
        StatElement.GetStat<CStatEnergy>().Reset();
        UsingVRPower = true;
        AbilityElement.ActivateAbility(CGame.Instance.CurrentMap.Proto.MapVRPowerName);
    }

    public void UpdateVRPower()
    {
        if (!UsingVRPower)
        {
            return;
        }
        // This checks for any ability in the Executing state, not only the VR power ability, so
        // another executing ability keeps the flag set.
        if (!AbilityElement.IsAnyAbilityInState(eAbilityState.Executing))
        {
            UsingVRPower = false;
        }
    }

    public override void CreateEntityController()
    {
        mController = new CPlayerController(this);
    }

    public void AdjustHealth(float delta)
    {
        var healthStat = StatElement.GetStat<CStatHealth>();
        healthStat.AdjustValue(delta, false);
    }

    private void AddStartingCurrency()
    {
        mCurrencies.Clear();

        var startingCurrency = GetProto().StartingCurrency;
        // This uses the CCurrency + operator, which returns a new instance; if the currency types
        // differ it logs an error and returns the starting currency unchanged.
        startingCurrency += ProgressionElement.GetTotalMedalCurrencyBonus();
        // The list was just cleared, so AddCurrencyAmount stores a copy and the proto's instance
        // never enters the player's list.
        AddCurrencyAmount(startingCurrency);
    }

    public CCurrency GetCurrency(eCurrencyType type)
    {
        for (int i = 0; i < mCurrencies.Count; ++i)
        {
            if (mCurrencies[i].CurrencyType == type)
            {
                return mCurrencies[i];
            }
        }
        return null;
    }

    public bool HasCurrencyAmount(CCurrency currency)
    {
        if (currency == null)
        {
            return false;
        }
        CCurrency playerCurrency = GetCurrency(currency.CurrencyType);
        // A currency type the player doesn't hold counts as zero.
        return playerCurrency != null && playerCurrency.Amount >= currency.Amount;
    }

    public bool CanAfford(CCostCurrencyProto cost)
    {
        // A null cost counts as free.
        if (cost == null)
        {
            return true;
        }
        for (int i = 0; i < cost.Currencies.Count; ++i)
        {
            if (!HasCurrencyAmount(cost.Currencies[i]))
            {
                return false;
            }
        }
        return true;
    }

    public bool SpendCost(CCostCurrencyProto cost)
    {
        if (cost == null)
        {
            return true;
        }
        // Every entry is checked before anything is spent, so a cost that can't be afforded takes
        // nothing.
        if (!CanAfford(cost))
        {
            return false;
        }
        for (int i = 0; i < cost.Currencies.Count; ++i)
        {
            if (!SpendCurrencyAmount(cost.Currencies[i]))
            {
                CLog.Error("something went wrong spending {0}", cost);
                return false;
            }
        }

        return true;
    }

    public bool SpendCurrencyAmount(CCurrency currency)
    {
        if (currency == null)
        {
            return false;
        }

        CCurrency playerCurrency = GetCurrency(currency.CurrencyType);
        if (playerCurrency == null)
        {
            return false;
        }

        if (playerCurrency.Amount < currency.Amount)
        {
            return false;
        }

        // Amount was checked above, so the negated adjustment cannot take the balance below zero.
        return playerCurrency.Adjust((int)-currency.Amount);
    }

    public bool AddCost(CCostCurrencyProto cost)
    {
        if (cost == null)
        {
            return true;
        }
        for (int i = 0; i < cost.Currencies.Count; ++i)
        {
            AddCurrencyAmount(cost.Currencies[i]);
        }
        return true;
    }

    public bool AddCurrencyAmount(CCurrency currency)
    {
        if (currency == null)
        {
            return false;
        }

        CCurrency playerCurrency = GetCurrency(currency.CurrencyType);
        if (playerCurrency == null)
        {
            // The first currency of a type is stored as a copy, so later adjustments don't change
            // the caller's object.
            mCurrencies.Add(new CCurrency(currency));
        }
        else
        {
            playerCurrency.Adjust((int)currency.Amount);
        }
        return true;
    }

    public bool CanHackUnit(CUnit unit)
    {
        if (UsingVRPower)
        {
            return false;
        }

        if (unit == null)
        {
            return false;
        }

        if (NumDronesRemaining == 0)
        {
            return false;
        }

        if (!unit.CanBeHacked())
        {
            return false;
        }

        return true;
    }

    public void HackUnit(CUnit unit)
    {
        if (!CanHackUnit(unit))
        {
            return;
        }

        // The first drone that is alive and not already running a hack ability is chosen: the
        // count drops, the drone gets the target and all its abilities start. If no drone
        // qualifies, nothing happens and the count stays the same.
        for (int i = 0; i < mDrones.Count; ++i)
        {
            if (mDrones[i].Dead)
            {
                continue;
            }
            if (mDrones[i].AbilityElement.IsRunningAbilityOfType<CAbilityHackCreep>())
            {
                continue;
            }
            --NumDronesRemaining;
            mDrones[i].Controller.SetTarget(unit);
            mDrones[i].ActivateAllAbilities();
            break;
        }
    }

    public void DroneReturned()
    {
        // Gives back the count that HackUnit took.
        ++NumDronesRemaining;
    }
}
