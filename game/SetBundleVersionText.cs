/*
 * An empty component marked to run in edit mode too.
 */
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
public class SetBundleVersionText : MonoBehaviour
{
}
