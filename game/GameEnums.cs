// The game's enums. Values that are saved or used as indices keep their order: eMedal is saved as
// its integer and compared by order, eEntityFlag indexes the entity's dynamic flag counters, and
// eCameraType indexes the camera rig.

public enum eAbilityFlag
{
    OnDeath,
}

/// <summary>
/// Idle comes first, because an ability starts out Idle.
/// </summary>
public enum eAbilityState
{
    Idle,
    Casting,
    Executing,
}

public enum eAbilityStatePhase
{
    Begin,
    Loop,
    End,
}

/// <summary>
/// Only ACTIVE abilities are held back while their owner is stunned; PASSIVE ones, such as effects
/// put on a target, still run.
/// </summary>
public enum eAbilityType
{
    ACTIVE,
    PASSIVE,
}

public enum eCameraFadeMode
{
    In,
    Out,
}

public enum eCameraType
{
    Primary,
}

public enum eConditionCompareType
{
    Equal,
    NotEqual,
}

public enum eCurrencyType
{
    Credits,
}

public enum eEntityFlag
{
    Boss,
    DetachChildrenOnDeath,
    Immortal,
    PersistSceneTransition,
    ShieldedAttached,
    TargetedForHacking,
    Untargetable,
    UntargetableByTowers,
    UntargetableByVRPowers,
    Unthrowable,
}

public enum eEntityMoveType
{
    Land,
    Air,
}

/// <summary>
/// Creeps are the enemy vehicles (team 1, as are hazards); Unit is the same value under the name
/// the VR powers use for them.
/// </summary>
public enum eEntityType
{
    Creep,
    Unit = Creep,
    Tower,
    Hazard,
    Ambient,
    Player,
    Drone,
    Projectile,
}

public enum eGameSetting
{
    NoDamage,
}

public enum eHackStage
{
    Pursuing,
    Hacking,
    Leaving,
    Returning,
}

/// <summary>
/// What the map's hazard may pick as a destination besides a random point.
/// </summary>
public enum eHazardTargetType
{
    None,
    Sockets,
    Creeps,
}

public enum eMapFlag
{
    WinGame,
}

public enum eMapMode
{
    Normal,
    Endless,
}

/// <summary>
/// None comes first, because a new map has not been set up yet.
/// </summary>
public enum eMapState
{
    None,
    NotStarted,
    Running,
    Paused,
    Won,
    Lost,
}

/// <summary>
/// Ordered from worst to best: a medal replaces the stored one only when its value is higher.
/// </summary>
public enum eMedal
{
    None,
    Bronze,
    Silver,
    Gold,
}

public enum eRoadLane
{
    Left,
    Center,
    Right,
}

/// <summary>
/// How a stat is applied to another: Set replaces the value, Add adds to it, Multiply scales it.
/// </summary>
public enum eStatApplyOperator
{
    Set,
    Add,
    Multiply,
}

/// <summary>
/// One per tower, each with its own placement hologram.
/// </summary>
public enum eTowerType
{
    Bullet,
    Missile,
    Railgun,
    Frost,
    AntiAir,
    Plasma,
    Mortar,
    Charger,
}

/// <summary>
/// Command indices of a selectable: 0 is the first action button, 1 the second.
/// </summary>
public enum eVRControl
{
    ToggleSellUpgrade,
    ConfirmOption,
}

public enum eXboxControl
{
    A,
    B,
    X,
    Y,
}
