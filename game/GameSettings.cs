using UnityEngine;

/// <summary>
/// Game-wide switches set on the scene object, such as turning off all damage. The first instance
/// is the one read; it sits on the persistent GameHook object so it lives across scenes.
/// </summary>
public class GameSettings : MonoBehaviour
{
    public eGameSetting[] Settings = new eGameSetting[0];

    public static GameSettings Instance { get; protected set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public bool IsSet(eGameSetting setting)
    {
        for (int i = 0; i < Settings.Length; ++i)
        {
            if (Settings[i] == setting)
            {
                return true;
            }
        }

        return false;
    }
}
