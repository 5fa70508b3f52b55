/*
 * Declares an empty component that requires a Camera and also runs in edit mode.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class SceneViewFX : MonoBehaviour {
}
