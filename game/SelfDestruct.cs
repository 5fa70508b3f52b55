/*
 * Removes its object once DestroyDelay of sim time has passed since it was last enabled, through
 * TrashMan's pool or by immediate destruction.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour {

    public float DestroyDelay = 1.0f;
    public bool UsePool = false;
    float mElapsed = 0;

    void OnEnable() {
        // Resetting here restarts the countdown when a pooled object is reused.
        mElapsed = 0;
    }

    void Update() {
        mElapsed += SimTime.deltaTime;
        if (mElapsed >= DestroyDelay) {
            if (UsePool) {
                TrashMan.despawn(gameObject);
            } else {
                GameObject.DestroyImmediate(gameObject);
            }
        }
    }
}
