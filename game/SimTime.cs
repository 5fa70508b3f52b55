using UnityEngine;
public class SimTime : MonoBehaviour {
  public delegate void SimTimeModifyHandler(ref float timeScale);

  static float mLastRealtime = 0;

  /// <summary>
  /// Replaced in Awake with the project's configured fixed step, so fixed updates scale from that
  /// value.
  /// </summary>
  static float mStartingFixedTime = 0.01f;	// typically the default fixed update time in Unity
  static float mBaseTimeScale = 1f;		// this is the 'normal' time scale

  public SimTimeModifyHandler OnSimTimeModify = delegate { };

  static SimTime mInstance;


  public static float time { get; protected set; }
  public static float deltaTime { get; protected set; }
  public static float deltaFixedTime { get; protected set; }
  public static float deltaRealtime { get; protected set; }
  public static float timeScale { get; protected set; }

  public static bool paused { get; protected set; }
  public static bool fastForward { get; protected set; }

  void Awake() {
    // Only the first SimTime survives; later copies remove just this component, not their
    // GameObject.
    if (mInstance != null) {
      Object.Destroy(this);
      return;
    }
    mInstance = this;

    mStartingFixedTime = UnityEngine.Time.fixedDeltaTime;

    Reset();
  }

  /// <summary>
  /// used between levels
  /// </summary>
  public static void Reset() {
    mLastRealtime = UnityEngine.Time.realtimeSinceStartup;

    paused = false;
    fastForward = false;

    mBaseTimeScale = 1f;
    SetTimeScale(mBaseTimeScale);
  }

  void Update() {
    // unity only tracks time with timeScale. having a pause/unpause is apparently too much to ask
    // so time still goes on when we don't want it. compensate here

    if (paused) {
      // Sim time scale is forced to zero here regardless of any OnSimTimeModify handlers.
      timeScale = 0;
      deltaFixedTime = 0;
    } else {
      float ts = UnityEngine.Time.timeScale;
      // Handlers may change the scale for sim time only; Unity's own timeScale is left as is.
      OnSimTimeModify(ref ts);
      timeScale = ts;
    }

	// Clamped at zero so a reset between frames cannot produce a negative step.
	deltaRealtime = Mathf.Max(0, UnityEngine.Time.realtimeSinceStartup - mLastRealtime);
	mLastRealtime = UnityEngine.Time.realtimeSinceStartup;

    float previousTime = time;
    // Caps the step at Unity's maximum delta, both scaled, e.g. a 1 s hitch at 2x with a 0.333 max
    // gives 0.666.
    deltaTime = Mathf.Min(deltaRealtime * timeScale, UnityEngine.Time.maximumDeltaTime * timeScale);
    time = previousTime + deltaTime;
  }

  void FixedUpdate() {
    // Each fixed step stands for mStartingFixedTime of real time (SetTimeScale scales Unity's step
    // with the time scale), however many of them Unity runs in one frame; scaled by the sim time
    // scale.
    deltaFixedTime = Mathf.Min(mStartingFixedTime * SimTime.timeScale, UnityEngine.Time.maximumDeltaTime * SimTime.timeScale);
  }

  public static void Pause() {
    if (paused) {
      return;
    }

    // Remembers the speed to return to on Resume.
    mBaseTimeScale = fastForward == true ? 2.0f : 1.0f;
    SetTimeScale(0f);

    paused = true;
  }

  public static void Resume() {
    if (!paused) {
      return;
    }

    SetTimeScale(mBaseTimeScale);

    paused = false;
  }

  public static void ToggleFastForward() {
    fastForward = !fastForward;

    mBaseTimeScale = fastForward == true ? 2.0f : 1.0f;
    // While paused the new speed waits for Resume.
    if (!paused) {
      SetTimeScale(mBaseTimeScale);
    }
  }

  private static void SetTimeScale(float timeScale) {
    UnityEngine.Time.timeScale = timeScale;
    // compensate for time scale for the fixed update
    UnityEngine.Time.fixedDeltaTime = timeScale * mStartingFixedTime;
  }
}
