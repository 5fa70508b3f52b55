using UnityEngine;

/// <summary>
/// Small helpers on engine types.
/// </summary>
public static class CUnityExtensions
{
    public static Color WithAlpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    public static Vector4 ToVector4(this Color color)
    {
        return new Vector4(color.r, color.g, color.b, color.a);
    }

    /// <summary>
    /// Does nothing on a missing object.
    /// </summary>
    public static void SafeSetActive(this GameObject gameObject, bool active)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(active);
        }
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        for (int i = 0; i < gameObject.transform.childCount; ++i)
        {
            gameObject.transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The angle from one direction to another, signed by the turn about the axis: turning from
    /// forward to right about up is positive.
    /// </summary>
    public static float AngleDegreesSigned(Vector3 from, Vector3 to, Vector3 axis)
    {
        float angle = Vector3.Angle(from, to);
        return Vector3.Dot(axis, Vector3.Cross(from, to)) < 0f ? -angle : angle;
    }

    /// <summary>
    /// Stops the coroutine if there is one.
    /// </summary>
    public static void SafeStopCoroutine(MonoBehaviour owner, Coroutine coroutine)
    {
        if (coroutine != null)
        {
            owner.StopCoroutine(coroutine);
        }
    }
}
