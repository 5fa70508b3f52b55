// Stand-in for the TrashMan object pool asset.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Clones prefabs on spawn and keeps despawned clones, inactive, for the next spawn of the
/// same prefab.</summary>
public static class TrashMan
{
    static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>(ReferenceEqualityComparer.Instance);
    static readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

    public static GameObject spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (pools.TryGetValue(prefab, out var pool))
        {
            while (pool.Count > 0)
            {
                var go = pool.Pop();
                if (go == null) { prefabOf.Remove(go); continue; }
                go.transform.position = position;
                go.transform.rotation = rotation;
                go.SetActive(true);
                return go;
            }
        }
        var clone = (GameObject)Object.Instantiate(prefab, position, rotation);
        prefabOf[clone] = prefab;
        return clone;
    }

    /// <summary>Pooled clones are deactivated for reuse; anything else is destroyed.</summary>
    public static void despawn(GameObject go)
    {
        if (go == null) return;
        if (!prefabOf.TryGetValue(go, out var prefab))
        {
            Object.Destroy(go);
            return;
        }
        if (!go.activeSelf) return;
        go.SetActive(false);
        if (!pools.TryGetValue(prefab, out var pool)) pools[prefab] = pool = new Stack<GameObject>();
        pool.Push(go);
    }
}
