/*
 * Lifts every child to one shared random height above this object and turns the whole group about
 * a random axis each frame; height, speed and axis are each drawn once in Awake, so they differ
 * per instance.
 */
using UnityEngine;

public class HubCloudMover : MonoBehaviour 
{
    public float HeightMin = 120.0f;
    public float HeightMax = 170.0f;
    public float SpeedMin = 0.2f;
    public float SpeedMax = 0.5f;

    private float mHeight;
    private float mSpeed;
    private Vector3 mRotationAxis;

    private void Awake()
    {
       mHeight = Random.Range(HeightMin, HeightMax);
       for(int i = 0; i < transform.childCount; ++i)
       {
           Transform childTransform = transform.GetChild(i);

           childTransform.localPosition = Vector3.up * mHeight;

       }
       mSpeed = Random.Range(SpeedMin, SpeedMax);
       mRotationAxis = Random.onUnitSphere;
    }

	// Update is called once per frame
	void Update () 
    {
        
        transform.Rotate(mRotationAxis, SimTime.deltaTime * mSpeed);
	}
}
