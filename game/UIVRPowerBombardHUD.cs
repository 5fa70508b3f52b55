/*
 * Heads-up display for a running VR power. The static SetRunningVRPower stores the power and shows
 * or hides the singleton HUD. While the HUD is showing, Update writes the remaining time and
 * removes the icons of used shots. Show and the HideSequence coroutine tween each reticle's scale
 * and material color in and out with a stagger. Shot sockets and icons are instantiated from
 * inactive templates, one per charge, and destroyed whenever the HUD hides.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class UIVRPowerBombardHUD : MonoBehaviour
{
    public float ReticleLastShotHideDelay = 0.5f;
    public float ReticleTransitionDuration = 0.25f;
    public float ReticleTransitionStagger = 0.1f;
    public Vector3 ReticleInitialScale = new Vector3(1.5f, 1.5f, 1.5f);
    public Vector3 ShotSpacing = new Vector3(0.1f, 0, 0);

    public Transform[] ReticleTransforms;
    public TMPro.TextMeshPro TimeRemainingText;
    public GameObject ShotSocketTemplate;
    public GameObject ShotTemplate;

    public GameObject ButtonHelp;

    public static UIVRPowerBombardHUD Instance { get; protected set; }

    public bool Showing { get { return mShowing; } }

    private bool                                    mShowing;
    private List<GameObject>                        mShotSocketObjects = new List<GameObject>();
    private List<GameObject>                        mShotObjects = new List<GameObject>();
    /// <summary>
    /// Static so SetRunningVRPower needs no HUD reference; it relies on Instance having been set in
    /// Awake before a power starts.
    /// </summary>
    private static CAbilityVRPower                  mCurrentlyRunningVRPower;

    private void Awake()
    {
        Instance = this;
        // Reticles start switched off without tweening, and Hide also clears the shot objects and
        // the timer label.
        Hide(true);
    }

    private void Start()
    {
        ShotSocketTemplate.SetActive(false);
        ShotTemplate.SetActive(false);
    }

    public void ToggleVisibility()
    {
        if (Showing)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        ButtonHelp.SetActive(true);
        // Stops a pending hide by name, which works because HideSequence is started by its string
        // name.
        StopCoroutine("HideSequence");

        for (int i = 0; i < ReticleTransforms.Length; ++i)
        {
            // The last reticle starts first: with three reticles and a stagger of 0.1, the delays
            // are 0.2, 0.1 and 0.
            float Delay = (ReticleTransitionStagger * (ReticleTransforms.Length - i - 1)); // stagger back
            ReticleTransforms[i].gameObject.SetActive(true);
            // Running tweens are killed and the start scale and transparent color are set
            // explicitly, so a show that interrupts a hide starts from the same point.
            HOTween.Kill(ReticleTransforms[i]);
            ReticleTransforms[i].localScale = ReticleInitialScale;
            HOTween.To(ReticleTransforms[i], ReticleTransitionDuration, new TweenParms().Prop("localScale", Vector3.one).Delay(Delay));
            MaterialColorPropertyUpdater materialFade = ReticleTransforms[i].GetComponentInChildren<MaterialColorPropertyUpdater>();
            HOTween.Kill(materialFade);
            materialFade.PropertyColor = materialFade.InitialColor.WithAlpha(0.0f);
            HOTween.To(materialFade, ReticleTransitionDuration, new TweenParms().Prop("PropertyColor", materialFade.InitialColor).Delay(Delay));
        }

        TimeRemainingText.gameObject.SetActive(true);
        mShowing = true;
    }

    public void Hide(bool immediate = false, int shotCount = 0)
    {
        if (immediate)
        {
            for (int i = 0; i < ReticleTransforms.Length; ++i)
            {
                ReticleTransforms[i].gameObject.SetActive(false);
            }
        }
        else
        {
            // For example, shotCount 2 gives a delay of 0, and shotCount 0 gives
            // ReticleLastShotHideDelay, 0.5 by default.
            float Delay = (shotCount > 0 ? 0.0f : ReticleLastShotHideDelay); // If we come in here all the shots are gone, need to hang around for the last one
            StartCoroutine("HideSequence", Delay);
        }

        // Shot objects and the timer label go at once, whatever the reticle delay.
        DestroyShotUI();

        TimeRemainingText.gameObject.SetActive(false);
        mShowing = false;
    }

    System.Collections.IEnumerator HideSequence(float HideDelay)
    {
        if (HideDelay > 0.0f)
            yield return new WaitForSeconds(HideDelay);

        ButtonHelp.SetActive(false);

        for (int i = 0; i < ReticleTransforms.Length; ++i)
        {
            float Delay = (ReticleTransitionStagger * (ReticleTransforms.Length - i - 1)); // stagger back
            HOTween.Kill(ReticleTransforms[i]);
            // The true argument makes the target relative, so each scale grows by
            // ReticleInitialScale from its current value.
            HOTween.To(ReticleTransforms[i], ReticleTransitionDuration, new TweenParms().Prop("localScale", ReticleInitialScale, true).Delay(Delay));
            MaterialColorPropertyUpdater materialFade = ReticleTransforms[i].GetComponentInChildren<MaterialColorPropertyUpdater>();
            HOTween.Kill(materialFade);
            HOTween.To(materialFade, ReticleTransitionDuration, new TweenParms().Prop("PropertyColor", materialFade.InitialColor.WithAlpha(0.0f)).Delay(Delay));
        }

        // Waits for the last staggered tween to end: duration plus stagger times count minus one,
        // for example 0.25 + 0.1 × 2 = 0.45 seconds for three reticles.
        yield return new WaitForSeconds(ReticleTransitionDuration + (ReticleTransitionStagger * (ReticleTransforms.Length - 1)));

        for (int i = 0; i < ReticleTransforms.Length; ++i)
        {
            ReticleTransforms[i].gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (mShowing && mCurrentlyRunningVRPower != null)
        {
            TimeRemainingText.text = mCurrentlyRunningVRPower.GetRemainingDuration().ToString("F3");
            UpdateShotUI(mCurrentlyRunningVRPower.GetRemainingShots());
        }
    }

    public static void SetRunningVRPower(CAbilityVRPower power)
    {
        // A second power cannot replace a running one; while one runs, only clearing with null is
        // accepted.
        if (mCurrentlyRunningVRPower != null && power != null)
        {
            CLog.Warn("trying to re-set a running VR Power");
            return;
        }

        int ShotsRemaining = 0;
        // The remaining shot count is read before clearing, so Hide can choose its delay.
        if (mCurrentlyRunningVRPower != null)
            ShotsRemaining = mCurrentlyRunningVRPower.GetRemainingShots();

        mCurrentlyRunningVRPower = power;
        if (mCurrentlyRunningVRPower != null)
        {
            UIVRPowerBombardHUD.Instance.Show();
            UIVRPowerBombardHUD.Instance.SetupShotUI(mCurrentlyRunningVRPower.GetRemainingShots());
        }
        else
        {
            UIVRPowerBombardHUD.Instance.Hide(false, ShotsRemaining);
        }
    }

    private void SetupShotUI(int numInitialShots)
    {
        // Instantiate one shot per ability charge
        for (int i = 0; i < numInitialShots; ++i)
        {
            // Centers the row: with three shots and a spacing of 0.1 on x, the base offset is
            // -0.1, giving offsets of -0.1, 0 and 0.1, which are then rotated by the HUD's
            // rotation.
            Vector3 baseOffset = (1 - numInitialShots) * 0.5f * ShotSpacing;
            Vector3 worldOffset = transform.rotation * (baseOffset + (i * ShotSpacing));
            GameObject shotSocketObject = Instantiate(ShotSocketTemplate, ShotSocketTemplate.transform.position + worldOffset, ShotSocketTemplate.transform.rotation);
            shotSocketObject.transform.parent = transform;
            shotSocketObject.SetActive(true);
            mShotSocketObjects.Add(shotSocketObject);

            GameObject shotObject = Instantiate(ShotTemplate, ShotTemplate.transform.position + worldOffset, ShotTemplate.transform.rotation);
            shotObject.transform.parent = transform;
            shotObject.SetActive(true);
            mShotObjects.Add(shotObject);
        }
    }

    private void UpdateShotUI(int numShotsRemaining)
    {
        // destroy any shots that were used
        for (int i = mShotObjects.Count - 1; i >= 0; --i)
        {
            // Removes icons from the end, so with five icons and two shots left, indices 4, 3 and
            // 2 go while the sockets stay.
            if (i >= numShotsRemaining)
            {
                Destroy(mShotObjects[i]);
                mShotObjects.RemoveAt(i);
            }
        }
    }

    private void DestroyShotUI()
    {
        // Both lists are emptied, so a later SetupShotUI starts from none.
        mShotObjects.ForEach(delegate(GameObject item) { Destroy(item); });
        mShotObjects.Clear();
        mShotSocketObjects.ForEach(delegate(GameObject item) { Destroy(item); });
        mShotSocketObjects.Clear();
    }
}
