/*
 * A build spot that holds at most one tower entity and turns selection commands into CGame calls
 * for placing, selling and upgrading. OnTowerSpawned, OnTowerSold and OnTowerUpgraded record or
 * clear the tower and spawn effects. A frozen socket must be paid for before use, and game cleanup
 * clears the tower and restores the frozen state the socket started with.
 */
using UnityEngine;

public class TowerSocket : MonoBehaviour
{
    /// <summary>
    /// Awake records the starting value so cleanup can restore it.
    /// </summary>
    public bool Frozen;
    public GameObject IceObject;
    public GameObject IceExplodePrefab;
    public GameObject SellFXPrefab;
    public GameObject UpgradeFXPrefab;
    /// <summary>
    /// Added to the socket position for spawned towers; the default lifts them 0.1 up.
    /// </summary>
    public Vector3 SpawnPositionOffset = new Vector3(0,.1f,0);

    public CEntity Tower { get { return mTower; } }

    protected SelectableSocket mSelectable;
    protected CEntity mTower;
    protected bool mStartedFrozen;

    private void Awake()
    {
        mStartedFrozen = Frozen;
    }

    // Use this for initialization
    void Start()
    {
        mSelectable = GetComponentInChildren<SelectableSocket>();
        if (mSelectable != null)
        {
            mSelectable.SelectableActivatedHandler += OnSelectableActivated;
        }
        // Both subscriptions are removed in OnDestroy.
        CGame.Instance.GameCleanupHandler += OnGameCleanup;
    }

    private void OnDestroy()
    {
        if(mSelectable != null)
        {
            mSelectable.SelectableActivatedHandler -= OnSelectableActivated;
        }
        CGame.Instance.GameCleanupHandler -= OnGameCleanup;
    }

    public Vector3 GetSpawnPosition()
    {
        return transform.position + SpawnPositionOffset;
    }

    public void OnTowerSpawned(CEntity tower)
    {
        if(tower == null)
        {
            CLog.Error("tower is null");
            return;
        }
        mTower = tower;
    }

    public void OnTowerSold(CEntity tower)
    {
        // Only the recorded tower may be sold; any other is logged and ignored.
        if (tower != mTower)
        {
            CLog.Warn("wrong tower sold?");
            return;
        }
        mTower = null;
        TrashMan.spawn(SellFXPrefab, transform.position, Quaternion.identity);

    }

    public void OnTowerUpgraded(CEntity tower)
    {
        if (tower != mTower)
        {
            CLog.Warn("wrong tower upgraded?");
            return;
        }
        TrashMan.spawn(UpgradeFXPrefab, transform.position, Quaternion.identity);

    }

    private void OnGameCleanup()
    {
        mTower = null;
        SetFrozen(mStartedFrozen);
    }

    private bool OnSelectableActivated(Selectable selectable, string command)
    {
        // PlaceTower depends on state: it unlocks a frozen socket, upgrades an existing tower, or
        // tries to place a new one.
        if (string.Compare(command, "PlaceTower") == 0)
        {
            if (Frozen)
            {
                // The price comes from the current map; if SpendCost fails the socket stays
                // frozen.
                CCostCurrencyProto cost = CGame.Instance.CurrentMap.Proto.SocketUnlockCost;
                if (CGame.Instance.Player.SpendCost(cost))
                {
                    SetFrozen(false);
                }
            }
            else  if (Tower != null)
            {
                CGame.Instance.UpgradeTowerInSocket(this);
            }
            else
            {
                bool placed = CGame.Instance.TryPlaceTower(this);
                if(!placed)
                {
                    MasterAudio.PlaySound3DAndForget("UI error cannot place tower", transform, false);

                }
            }

            return true;
        }
        if (string.Compare(command, "SellTower") == 0)
        {
            if (Tower != null)
            {
                CGame.Instance.SellTowerFromSocket(this);
            }
            return true;
        }
        // Unlike SellTower, this case doesn't check for a tower first.
        if (string.Compare(command, "UpgradeTower") == 0)
        {
            CGame.Instance.UpgradeTowerInSocket(this);
            return true;
        }
        return false;
    }

    private void SetFrozen(bool frozen)
    {

        // Calls with the current value do nothing, so no extra ice burst spawns.
        if (frozen == Frozen)
            return;

        Frozen = frozen;
        IceObject.SetActive(frozen);
        if (!frozen)
        {
            // The burst appears only on thawing; freezing just shows the ice.
            TrashMan.spawn(IceExplodePrefab, IceObject.transform.position, Quaternion.identity);
        }
    }

    public Vector3 GetFlyoutSpawnPosition()
    {
        return transform.position + Vector3.up;
    }
}
