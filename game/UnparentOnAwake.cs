/*
 * As soon as the object awakes, detaches it to the scene root while keeping its world placement.
 */
using UnityEngine;

public class UnparentOnAwake : MonoBehaviour {
    public void Awake()
    {
        transform.SetParent(null);
    }
}
