using UnityEngine;
using InControl;

/// <summary>
/// Persistent scene hook that drives CGame every frame and holds the shared art the game code
/// reads. The first instance survives scene loads; copies placed in later scenes remove their
/// whole object.
/// </summary>
public class GameHook : MonoBehaviour
{
    public Material BronzeMedalMat;
    public Material SilverMedalMat;
    public Material GoldMedalMat;
    public GameObject HubMedalAwardPrefab;
    public GameObject HubLevelUnlockPrefab;
    public GameObject IngameMedalAwardPrefab;
    public GameObject GamepadHelpPrefab;

    public static GameHook Instance { get; protected set; }

    /// <summary>
    /// Set by the hub on its first entry, so later returns from a map do not force the main menu.
    /// </summary>
    public bool HubEnteredThisSession { get; set; }

    // Counted per Update and per FixedUpdate, for the load-balancing buckets.
    private uint mUpdateFrame;
    private uint mFixedUpdateFrame;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// True on one Update in every interval: with interval 6, bucket 2 is updated on frames 2, 8,
    /// 14 and so on.
    /// </summary>
    public bool ShouldBucketUpdate(uint interval, uint bucket)
    {
        return (mUpdateFrame % interval) == bucket;
    }

    public bool ShouldFixedBucketUpdate(uint interval, uint bucket)
    {
        return (mFixedUpdateFrame % interval) == bucket;
    }

    public static void ToggleYInvert()
    {
        InputManager.InvertYAxis = !InputManager.InvertYAxis;
    }

    private void FixedUpdate()
    {
        ++mFixedUpdateFrame;
        CGame.Instance.OnFixedUpdate();
    }

    private void Update()
    {
        ++mUpdateFrame;
        CGame.Instance.OnUpdate();
    }

    private void LateUpdate()
    {
        CGame.Instance.OnLateUpdate();
    }
}
