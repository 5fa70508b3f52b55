/*
 * A static cache of Unity Resources.Load results keyed by path, shared until Clear is called. A
 * null or empty path returns null, and a failed load caches null as well, so later calls for that
 * path return null without loading again.
 */
using System.Collections.Generic;
using UnityEngine;

public class CResourceCache
{
    public static bool Preloading { get; set; }

    private static Dictionary<string, Object> mResourceMap = new Dictionary<string, Object>();

    public static Object Load(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        Object resource;
        if (!mResourceMap.TryGetValue(path, out resource))
        {
            resource = Resources.Load(path);
            mResourceMap[path] = resource;
        }

        return resource;
    }

    public static void Clear()
    {
        mResourceMap.Clear();
    }
}
