// Stand-in for the Oculus utilities: OVRScreenFade (an eye's screen fade) and OVRPlatformMenu (back-button handler).
using System;
using System.Collections;
using UnityEngine;

/// <summary>An eye camera's fade to black; keeps the current fade alpha (0 clear, 1 black).</summary>
public class OVRScreenFade : MonoBehaviour
{
    public float fadeTime = 2.0f;
    public float currentAlpha;

    /// <summary>Fades to black over fadeTime, then runs the callback (if any).</summary>
    public IEnumerator FadeOut(Action onComplete)
    {
        float start = currentAlpha, elapsed = 0f;
        while (elapsed < fadeTime)
        {
            yield return null;
            elapsed += Time.deltaTime;
            currentAlpha = Mathf.Lerp(start, 1f, elapsed / fadeTime);
        }
        currentAlpha = 1f;
        if (onComplete != null) onComplete();
    }
}

/// <summary>What the platform does on a short press of the back button; the scene sets it.</summary>
public class OVRPlatformMenu : MonoBehaviour
{
    public enum eHandler { ShowConfirmQuit, ResetCursor }

    public eHandler shortPressHandler = eHandler.ShowConfirmQuit;
}
