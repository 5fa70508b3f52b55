/*
 * Only holds serialized placement settings; its Awake, Start and Update bodies are empty, so
 * nothing here uses them at runtime.
 */
using UnityEngine;

public class PathNodePlacer : MonoBehaviour
{

    public GameObject PathNodePrefab;
    public MegaShapeLoft surfaceLoft;
    public float StartOffset = 1;
    public float EndOffset = 1;
    public float Interval = 1;
    public int surfaceLayer = -1;
    public float crossalpha = 0.775f;

    void Awake ()
    {

    }
    void Start ()
    {
	 
    }
    void Update ()
    {
	
    }
}
