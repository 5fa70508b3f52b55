// Stand-in for the Master Audio sound asset: a sound device that plays nothing and keeps the playlist state.
using UnityEngine;

public static class MasterAudio
{
    static float fadeFrom = 1f, fadeTo = 1f, fadeStart, fadeTime;

    /// <summary>The playlist last changed to (null before any).</summary>
    public static string PlaylistName { get; private set; }

    /// <summary>The playlist volume, moving linearly (in real time) during a fade.</summary>
    public static float PlaylistVolume
    {
        get
        {
            float t = fadeTime > 0f ? (Time.realtimeSinceStartup - fadeStart) / fadeTime : 1f;
            return fadeFrom + (fadeTo - fadeFrom) * Mathf.Clamp01(t);
        }
    }

    public static void ChangePlaylistByName(string playlistName, bool playFirstClip) { PlaylistName = playlistName; }
    public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
    {
        fadeFrom = PlaylistVolume;
        fadeTo = targetVolume;
        fadeStart = Time.realtimeSinceStartup;
        MasterAudio.fadeTime = fadeTime;
    }
    public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime) { FadePlaylistToVolume(targetVolume, fadeTime); }

    static PlaySoundResult Play(string soundName) { return new PlaySoundResult { SoundPlayed = true, ActingVariation = new SoundGroupVariation(soundName) }; }

    public static PlaySoundResult PlaySound(string soundName) { return Play(soundName); }
    public static bool PlaySoundAndForget(string soundName) { return Play(soundName).SoundPlayed; }
    public static bool PlaySound3DAndForget(string soundName, Transform sourceTrans = null, bool attachToSource = false) { return Play(soundName).SoundPlayed; }
    public static bool PlaySound3DAtTransformAndForget(string soundName, Transform sourceTrans, float volumePercentage = 1f) { return Play(soundName).SoundPlayed; }
    public static bool PlaySound3DAtVector3AndForget(string soundName, Vector3 sourcePosition) { return Play(soundName).SoundPlayed; }
    public static PlaySoundResult PlaySound3DFollowTransform(string soundName, Transform sourceTrans) { return Play(soundName); }
    public static bool PlaySound3DFollowTransformAndForget(string soundName, Transform sourceTrans) { return Play(soundName).SoundPlayed; }
}

public class PlaySoundResult
{
    public bool SoundPlayed;
    public SoundGroupVariation ActingVariation;
}

/// <summary>One playing sound: playing until stopped or faded out.</summary>
public class SoundGroupVariation
{
    public SoundGroupVariation(string soundName) { SoundName = soundName; IsPlaying = true; }
    public string SoundName { get; private set; }
    public bool IsPlaying { get; private set; }
    public void Stop(bool stopEndDetection) { IsPlaying = false; }
    public void FadeOutNow() { IsPlaying = false; }
}
