/*
 * Plays the startup splash. Awake shows only the company logo; a coroutine then waits 0.25 s,
 * plays the logo sound, waits 1.75 s plus the fade time and 0.1 s, and fades both eye cameras out.
 * Only the left fade's completion starts loading the hub scene asynchronously, and one frame after
 * the fades begin the game is initialised with the data path.
 */
using System.Collections;

using UnityEngine;

public class Launcher : MonoBehaviour
{
    public static string HubSceneName = "hub";

    public GameObject CompanyLogoObject;
    public GameObject GameLogoObject;
    public GameObject DemoObject;
    public OVRScreenFade LeftCamera;
    public OVRScreenFade RightCamera;
    private float FadeDuration = 1f;
    

    private bool mDoneWithInitialFadeIn;
    private bool mFinishingLaunch;

    private void Awake()
    {
        CompanyLogoObject.SetActive(true);
        GameLogoObject.SetActive(false);
        DemoObject.SetActive(false);
    }

    private void Start()
    {
        StartCoroutine(LauncherSequence());
    }

    private void Update()
    {
    }

    // I2_Localize
    private IEnumerator LauncherSequence()
    {
        yield return new WaitForSeconds(0.25f);
        mDoneWithInitialFadeIn = true;

        MasterAudio.PlaySound3DAtTransformAndForget("company logo", CompanyLogoObject.transform, 0.8f);
        yield return new WaitForSeconds(1.75f);
        yield return new WaitForSeconds(FadeDuration + 0.1f);

        StartCoroutine(FinishLaunching());
    }

    private IEnumerator FinishLaunching()
    {
        mFinishingLaunch = true;
        LeftCamera.StartCoroutine(LeftCamera.FadeOut(() => Application.LoadLevelAsync(HubSceneName)));
        RightCamera.StartCoroutine(RightCamera.FadeOut(null));

        yield return null;
        CGame.Instance.Init(Application.dataPath);
    }
}
