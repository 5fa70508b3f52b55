// Stand-in for the Master Audio sound asset: a sound device that plays nothing.
using UnityEngine;

public static class MasterAudio
{
    public static void ChangePlaylistByName(string playlistName, bool playFirstClip) { }
    public static void FadePlaylistToVolume(float targetVolume, float fadeTime) { }
    public static void FadeAllPlaylistsToVolume(float targetVolume, float fadeTime) { }

    /// <summary>
    /// Plays nothing and reports any name as played, with a new variation each time; Master Audio
    /// itself plays a clip from the named sound group.
    /// </summary>
    static PlaySoundResult Play(string soundName) { return new PlaySoundResult { SoundPlayed = true, ActingVariation = new SoundGroupVariation() }; }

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

/// <summary>One playing sound.</summary>
public class SoundGroupVariation
{
    public void Stop(bool stopEndDetection) { }
    public void FadeOutNow() { }
}
