// Stand-in for the Oculus utilities: OVRScreenFade (an eye's screen fade) and OVRPlatformMenu (the back button's short press).
using System;
using System.Collections;
using System.Reflection;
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

/// <summary>The platform's back-button handler. A short press of the back key (Escape, as the phone
/// sends it) goes first to the scene's OnBackButtonShortPress() handlers; when none of them takes it
/// (returns true), the platform does what shortPressHandler says: its quit confirmation, or a reset of
/// the view's cursor. A long press is left to the platform.</summary>
public class OVRPlatformMenu : MonoBehaviour
{
    public enum eHandler { ShowConfirmQuit, ResetCursor }

    public eHandler shortPressHandler = eHandler.ShowConfirmQuit;

    const float LongPressDelay = 0.75f;
    float downTime = -1f;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) downTime = Time.realtimeSinceStartup;
        if (!Input.GetKeyUp(KeyCode.Escape) || downTime < 0f) return;
        bool shortPress = Time.realtimeSinceStartup - downTime < LongPressDelay;
        downTime = -1f;
        if (!shortPress) return;
        bool handled = false;
        foreach (MonoBehaviour mb in FindObjectsOfType<MonoBehaviour>())
        {
            var m = mb.GetType().GetMethod("OnBackButtonShortPress", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null && m.ReturnType == typeof(bool)) handled |= (bool)m.Invoke(mb, null);
        }
        if (!handled) Debug.Log(shortPressHandler == eHandler.ShowConfirmQuit ? "Platform UI: quit the app? (confirm quit)" : "Platform UI: cursor reset to the view centre");
    }
}
