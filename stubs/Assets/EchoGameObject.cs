// Stand-in for the Echo outline effect asset: EchoGameObject.
using UnityEngine;

/// <summary>An object the outline renderer draws with an outline while Outline(true) holds.</summary>
public class EchoGameObject : MonoBehaviour
{
    public bool outlined;

    public void Outline(bool show) { outlined = show; }
}
