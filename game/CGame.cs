using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's core: the proto database, the player and its saved profile, every live entity, and
/// the current map from loading through play to its end. GameHook calls OnFixedUpdate, OnUpdate and
/// OnLateUpdate each frame; nothing runs until Init has made the player.
/// </summary>
public class CGame
{
    public delegate void OnEntityDiedDelegate(CEntity entity);
    public delegate void OnGameCleanupDelegate();
    public delegate void OnMapSetupCompleteDelegate();

    /// <summary>
    /// The empty default handlers mean the delegates can be invoked without null checks.
    /// </summary>
    public OnEntityDiedDelegate EntityDiedHandler = ((entity) => { });
    public OnGameCleanupDelegate GameCleanupHandler = (() => { });
    public OnMapSetupCompleteDelegate MapSetupCompleteHandler = (() => { });

    public const string PlayerProtoName = "Player";
    public const string ProfileFileName = "profile.es2";
    /// <summary>
    /// Version 3 added the endless score of each map and version 4 the game-won panel flag.
    /// </summary>
    public const int ProfileVersion = 4;

    private static CGame mInstance;

    public static CGame Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new CGame();
            }
            return mInstance;
        }
    }

    public static CGameDB GameDB { get; protected set; }

    public CPlayer Player { get; protected set; }
    public CMap CurrentMap { get; protected set; }
    public string LastPlayedMapName { get; protected set; }
    public bool GameLost { get; protected set; }

    /// <summary>
    /// Set by the Replay button; the map restarts at the start of the next update.
    /// </summary>
    public bool RestartRequested { get; set; }

    /// <summary>
    /// Living, targetable enemy creeps, the one nearest its goal first. Rebuilt each frame before
    /// the entities' late update, where towers pick their targets from it.
    /// </summary>
    public List<CEntity> SortedCreepTargets { get { return mSortedCreepTargets; } }

    private List<CEntity> mEntities = new List<CEntity>();
    // Spawned by the map on its first setup; they stay through restarts.
    private List<CEntity> mMapAmbientEntities = new List<CEntity>();
    private List<CEntity> mSortedCreepTargets = new List<CEntity>();

    /// <summary>
    /// Reads every proto from the packaged app, makes the player and loads the saved profile, if
    /// there is one.
    /// </summary>
    public void Init(string dataPath)
    {
        GameDB = new CGameDB(dataPath);
        GameDB.Init();

        Player = SpawnEntity(PlayerProtoName, Vector3.zero, Quaternion.identity) as CPlayer;
        if (Player == null)
        {
            CLog.Error("couldn't create the player from proto {0}", PlayerProtoName);
            return;
        }

        LoadProfile();
    }

    #region Entities

    /// <summary>
    /// Creates the entity of the proto's class, spawns its object and tracks it until it dies.
    /// Returns null when the proto is unknown or the object cannot be spawned.
    /// </summary>
    public CEntity SpawnEntity(string protoName, Vector3 position, Quaternion rotation, CEntity attachParent = null, int attachIndex = 0)
    {
        CEntityProto proto = GameDB.GetProto<CEntityProto>(protoName);
        if (proto == null)
        {
            return null;
        }

        CEntity entity = CreateEntity(proto);
        // Tracked before Spawn, because spawning also spawns the attached children, which are
        // tracked after their parent.
        mEntities.Add(entity);
        entity.Spawn(position, rotation, attachParent, attachIndex);

        if (entity.ObjectLink == null)
        {
            mEntities.Remove(entity);
            entity.Cleanup();
            return null;
        }

        return entity;
    }

    private CEntity CreateEntity(CEntityProto proto)
    {
        if (proto is CPlayerProto)
        {
            return new CPlayer(proto as CPlayerProto);
        }

        if (proto is CProjectileProto)
        {
            return new CProjectile(proto as CProjectileProto);
        }

        if (proto is CUnitProto)
        {
            return new CUnit(proto as CUnitProto);
        }

        return new CEntity(proto);
    }

    /// <summary>
    /// Called by every entity as it dies; the handlers run while the entity still has its object.
    /// </summary>
    public void OnEntityDied(CEntity entity)
    {
        EntityDiedHandler(entity);
    }

    /// <summary>
    /// Removes dead and sold entities; their elements are cleaned up and their objects, if still
    /// out, go back to the pool.
    /// </summary>
    private void CleanupEntities()
    {
        for (int i = mEntities.Count - 1; i >= 0; --i)
        {
            CEntity entity = mEntities[i];
            if (entity.Dead || entity.MarkedForDeath)
            {
                mEntities.RemoveAt(i);
                mMapAmbientEntities.Remove(entity);
                mSortedCreepTargets.Remove(entity);
                entity.Cleanup();
            }
        }
    }

    /// <summary>
    /// Removes every entity of the map; the player and other entities that persist across scenes
    /// stay, and so do the map's ambient entities when keepAmbient is set.
    /// </summary>
    private void RemoveMapEntities(bool keepAmbient)
    {
        for (int i = mEntities.Count - 1; i >= 0; --i)
        {
            CEntity entity = mEntities[i];
            if (entity.IsFlagSet(eEntityFlag.PersistSceneTransition))
            {
                continue;
            }

            if (keepAmbient && mMapAmbientEntities.Contains(entity))
            {
                continue;
            }

            mEntities.RemoveAt(i);
            entity.Cleanup();
        }

        if (!keepAmbient)
        {
            mMapAmbientEntities.Clear();
        }
        mSortedCreepTargets.Clear();
    }

    /// <summary>
    /// Enemies are creeps on another team than the player's; the leader has the fewest waypoints
    /// left, then the shortest distance to its goal.
    /// </summary>
    private void UpdateSortedCreepTargets()
    {
        mSortedCreepTargets.Clear();
        for (int i = 0; i < mEntities.Count; ++i)
        {
            CEntity entity = mEntities[i];
            if (entity.Dead || entity.GetProto().EntityType != eEntityType.Creep || entity.TeamID == Player.TeamID)
            {
                continue;
            }

            if (!entity.CanBeTargeted() || entity.IsFlagSet(eEntityFlag.UntargetableByTowers))
            {
                continue;
            }

            mSortedCreepTargets.Add(entity);
        }

        mSortedCreepTargets.Sort((a, b) =>
        {
            int result = a.GetWaypointsToGoal().CompareTo(b.GetWaypointsToGoal());
            if (result == 0)
            {
                result = a.GetRealDistanceToGoalSquared().CompareTo(b.GetRealDistanceToGoalSquared());
            }
            return result;
        });
    }

    #endregion

    #region Frame

    public void OnFixedUpdate()
    {
        if (Player == null)
        {
            return;
        }

        for (int i = 0; i < mEntities.Count; ++i)
        {
            if (!mEntities[i].MarkedForDeath)
            {
                mEntities[i].OnFixedUpdate();
            }
        }
    }

    /// <summary>
    /// A requested restart comes first; then the map advances (waves, win and loss), then every
    /// entity, then the dead are removed.
    /// </summary>
    public void OnUpdate()
    {
        if (Player == null)
        {
            return;
        }

        if (RestartRequested)
        {
            RestartRequested = false;
            RestartMap();
        }

        if (CurrentMap != null)
        {
            CurrentMap.OnUpdate();
        }

        // Entities spawned during this loop are appended and updated in the same frame.
        for (int i = 0; i < mEntities.Count; ++i)
        {
            if (!mEntities[i].MarkedForDeath)
            {
                mEntities[i].OnUpdate();
            }
        }

        CleanupEntities();
    }

    public void OnLateUpdate()
    {
        if (Player == null)
        {
            return;
        }

        UpdateSortedCreepTargets();

        for (int i = 0; i < mEntities.Count; ++i)
        {
            if (!mEntities[i].MarkedForDeath)
            {
                mEntities[i].OnLateUpdate();
            }
        }

        CleanupEntities();
    }

    #endregion

    #region Maps

    /// <summary>
    /// Leaves the current map and loads the scene named after the map proto. The map is set up on
    /// the next frame, once the scene's objects exist: it is reset with its intro, the player
    /// starts on it, MapSetupCompleteHandler runs and the map waits in NotStarted until the player
    /// starts it (Start button or a StartMap world button).
    /// </summary>
    public void LoadMap(string mapName, eMapMode mode)
    {
        CMapProto proto = GameDB.GetProto<CMapProto>(mapName);
        if (proto == null)
        {
            return;
        }

        CleanupMap();

        LastPlayedMapName = mapName;
        Application.LoadLevel(proto.Name);
        GameHook.Instance.StartCoroutine(MapSetupSequence(proto, mode));
    }

    private IEnumerator MapSetupSequence(CMapProto proto, eMapMode mode)
    {
        yield return null;

        CurrentMap = new CMap(proto, mode);
        CurrentMap.MapChangeStateHandler += OnMapStateChanged;

        int entityCount = mEntities.Count;
        CurrentMap.Reset(true);
        mMapAmbientEntities.AddRange(mEntities.GetRange(entityCount, mEntities.Count - entityCount));

        StartMap();
    }

    private void StartMap()
    {
        Player.OnStartMap(CurrentMap);
        MapSetupCompleteHandler();
        CurrentMap.SetState(eMapState.NotStarted);
    }

    /// <summary>
    /// Restarts the current map in place: its creeps, towers and drones go, the sockets and the
    /// map are reset without the intro, and the player starts over.
    /// </summary>
    private void RestartMap()
    {
        if (CurrentMap == null)
        {
            return;
        }

        SimTime.Reset();
        GameLost = false;
        Player.AbilityElement.CancelAllAbilities();

        RemoveMapEntities(true);
        GameCleanupHandler();

        CurrentMap.Reset(false);
        StartMap();
    }

    public void ExitToHub()
    {
        CleanupMap();
        Application.LoadLevel(Launcher.HubSceneName);
    }

    /// <summary>
    /// Ends the current map, if any, while its scene objects still exist.
    /// </summary>
    private void CleanupMap()
    {
        if (CurrentMap != null)
        {
            Player.OnClearMap(CurrentMap);
            CurrentMap.MapChangeStateHandler -= OnMapStateChanged;
            CurrentMap = null;
        }

        Player.AbilityElement.CancelAllAbilities();
        RemoveMapEntities(false);
        GameCleanupHandler();

        SimTime.Reset();
        GameLost = false;
        RestartRequested = false;
    }

    /// <summary>
    /// The HUD shows the end of the map; rewards come from the player's own handler.
    /// </summary>
    private void OnMapStateChanged(CMap map, eMapState previousState)
    {
        if (map.State == eMapState.Won)
        {
            UIHUDController.Instance.ShowMapWonSequence();
        }
        else if (map.State == eMapState.Lost)
        {
            GameLost = true;
            UIHUDController.Instance.ShowMapLostSequence();
        }
    }

    public void SetPaused(bool paused)
    {
        if (paused)
        {
            SimTime.Pause();
            if (CurrentMap != null && CurrentMap.State == eMapState.Running)
            {
                CurrentMap.SetState(eMapState.Paused);
            }
        }
        else
        {
            SimTime.Resume();
            if (CurrentMap != null && CurrentMap.State == eMapState.Paused)
            {
                CurrentMap.SetState(eMapState.Running);
            }
        }
    }

    public void TogglePause()
    {
        SetPaused(!SimTime.paused);
    }

    #endregion

    #region Towers

    /// <summary>
    /// Buys the tower picked in the HUD into an empty, thawed socket. Refused while placement is
    /// blocked, after the map has ended, or when the player can't pay.
    /// </summary>
    public bool TryPlaceTower(TowerSocket socket)
    {
        if (!CanChangeTowers() || socket.Frozen || socket.Tower != null)
        {
            return false;
        }

        CUnitProto towerProto = UIHUDController.Instance.GetSelectedTowerProto() as CUnitProto;
        if (towerProto == null)
        {
            return false;
        }

        CCostCurrencyProto cost = towerProto.Cost as CCostCurrencyProto;
        if (!Player.SpendCost(cost))
        {
            return false;
        }

        CEntity tower = SpawnEntity(towerProto.Name, socket.GetSpawnPosition(), socket.transform.rotation);
        if (tower == null)
        {
            // nothing was placed, so nothing is charged
            Player.AddCost(cost);
            return false;
        }

        socket.OnTowerSpawned(tower);
        SpawnCostFlyout(cost, socket, false);
        return true;
    }

    public bool UpgradeTowerInSocket(TowerSocket socket)
    {
        CEntity tower = socket.Tower;
        if (!CanChangeTowers() || tower == null)
        {
            return false;
        }

        CCostCurrencyProto cost = tower.GetUpgradeCost();
        if (!tower.Upgrade())
        {
            return false;
        }

        tower.ObjectLink.OnUpgraded();
        socket.OnTowerUpgraded(tower);
        SpawnCostFlyout(cost, socket, false);
        return true;
    }

    /// <summary>
    /// Refunds the tower's sell value in credits and removes it at the end of this update.
    /// </summary>
    public bool SellTowerFromSocket(TowerSocket socket)
    {
        CUnit tower = socket.Tower as CUnit;
        if (!CanChangeTowers() || tower == null)
        {
            return false;
        }

        CCostCurrencyProto refund = new CCostCurrencyProto();
        refund.Currencies = new List<CCurrency>();
        refund.Currencies.Add(new CCurrency(eCurrencyType.Credits, tower.GetSellCostAmount()));
        Player.AddCost(refund);

        tower.MarkedForDeath = true;
        socket.OnTowerSold(tower);
        SpawnCostFlyout(refund, socket, true);
        return true;
    }

    private bool CanChangeTowers()
    {
        return CurrentMap != null && !CurrentMap.IsFinished && !Player.BlockPlacement;
    }

    private void SpawnCostFlyout(CCostCurrencyProto cost, TowerSocket socket, bool gained)
    {
        if (cost != null && cost.Currencies != null && cost.Currencies.Count > 0)
        {
            FlyoutManager.SpawnCurrencyFlyout(cost.Currencies[0], socket.GetFlyoutSpawnPosition(), gained);
        }
    }

    #endregion

    #region Profile

    private string GetProfilePath()
    {
        return Path.Combine(Application.persistentDataPath, ProfileFileName);
    }

    /// <summary>
    /// Writes the version first, then the player's progression.
    /// </summary>
    public void SaveProfile()
    {
        if (Player == null)
        {
            return;
        }

        using (ES2Writer writer = ES2Writer.Create(GetProfilePath()))
        {
            writer.Write(ProfileVersion);
            Player.Save(writer);
            writer.Save();
        }
    }

    /// <summary>
    /// A missing file means a new profile: the player keeps its starting progression.
    /// </summary>
    private void LoadProfile()
    {
        string path = GetProfilePath();
        if (!File.Exists(path))
        {
            return;
        }

        using (ES2Reader reader = ES2Reader.Create(path))
        {
            int version = reader.Read<int>();
            Player.Load(reader, version);
        }
    }

    #endregion
}
