using UnityEngine;

/// <summary>
/// One point an entity fires from: shots and launch effects leave from LaunchOrigin, along its
/// forward direction.
/// </summary>
public class CLaunchPointInfo
{
    public CLaunchPointInfo(Transform launchOrigin)
    {
        LaunchOrigin = launchOrigin;
    }

    public Transform LaunchOrigin { get; protected set; }
}
