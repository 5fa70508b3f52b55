using UnityEngine;

/// <summary>
/// Scene's camera rig lookup, indexed by eCameraType: the root object that is moved around and the
/// transform the view looks through. Also fades the view to black and back over an overlay
/// renderer per camera.
/// </summary>
public class CameraManager : MonoBehaviour
{
    public GameObject[] CameraRootObjects = new GameObject[0];
    public Transform[] CameraTransforms = new Transform[0];
    public Renderer[] FadeRenderers = new Renderer[0];
    public Color FadeColor = Color.black;

    // Off means the view is turned by mouse and stick (MouseLook) instead of the headset.
    public bool UseVRCamera = true;

    public static CameraManager Instance { get; protected set; }

    // 0 is clear, 1 fully faded; one entry per camera type
    private float[] mFadeAmounts;
    private float[] mFadeTargets;
    private float[] mFadeTimes;
    private float mLastRealtime;

    private void Awake()
    {
        Instance = this;

        mFadeAmounts = new float[FadeRenderers.Length];
        mFadeTargets = new float[FadeRenderers.Length];
        mFadeTimes = new float[FadeRenderers.Length];
        for (int i = 0; i < FadeRenderers.Length; ++i)
        {
            ApplyFade(i);
        }
        mLastRealtime = Time.realtimeSinceStartup;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public GameObject GetCameraRootObject(eCameraType type)
    {
        return CameraRootObjects[(int)type];
    }

    public Transform GetCameraTransform(eCameraType type)
    {
        return CameraTransforms[(int)type];
    }

    /// <summary>
    /// Fades the camera's view out to FadeColor or back in over the given seconds of real time, so
    /// it still runs while the game is paused. Does nothing without a manager in the scene.
    /// </summary>
    public static void Fade(eCameraType type, eCameraFadeMode mode, float time)
    {
        if (Instance == null)
        {
            return;
        }

        Instance.StartFade((int)type, mode == eCameraFadeMode.Out ? 1f : 0f, time);
    }

    private void StartFade(int index, float target, float time)
    {
        if (index >= FadeRenderers.Length)
        {
            return;
        }

        mFadeTargets[index] = target;
        mFadeTimes[index] = time;
    }

    private void Update()
    {
        float delta = Time.realtimeSinceStartup - mLastRealtime;
        mLastRealtime = Time.realtimeSinceStartup;

        for (int i = 0; i < FadeRenderers.Length; ++i)
        {
            if (mFadeAmounts[i] != mFadeTargets[i])
            {
                // A zero time fades at once.
                float step = mFadeTimes[i] > 0f ? delta / mFadeTimes[i] : 1f;
                mFadeAmounts[i] = mFadeTargets[i] > mFadeAmounts[i]
                    ? Mathf.Min(mFadeTargets[i], mFadeAmounts[i] + step)
                    : Mathf.Max(mFadeTargets[i], mFadeAmounts[i] - step);
                ApplyFade(i);
            }
        }
    }

    private void ApplyFade(int index)
    {
        Renderer fadeRenderer = FadeRenderers[index];
        if (fadeRenderer == null)
        {
            return;
        }

        // The overlay is only shown while some fade is left.
        fadeRenderer.gameObject.SetActive(mFadeAmounts[index] > 0f);
        Color color = FadeColor;
        color.a = mFadeAmounts[index];
        fadeRenderer.material.SetColor("_Color", color);
    }
}
