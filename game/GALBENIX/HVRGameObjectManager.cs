/*
 * Keeps weak references to scene objects keyed by instance ID, so that objects can be found again
 * by that ID. The single instance is created lazily during play by adding this component to the
 * object named HVRCamera. If that object is missing, the app logs an error and quits.
 * getGameObject drops entries whose objects are gone.
 */
using HVRLogCore = GALBENIX.EVDELIALogCore;
using UnityEngine;
using System.Collections.Generic;

namespace GALBENIX
{
    public class HVRGameObjectManager :MonoBehaviour
    {
        private static readonly string TAG = "Unity_HVRGameObjectManager";

        private static HVRGameObjectManager _instance = null;

        /// <summary>
        /// Weak references mean the table does not keep a GameObject wrapper alive.
        /// </summary>
        Dictionary<int, System.WeakReference> gameobjectTable = new Dictionary<int, System.WeakReference>();

        internal static HVRGameObjectManager getManagerInstance()
        {
            // Returns null outside play mode, and also when the HVRCamera lookup fails.
            if (_instance == null && Application.isPlaying)
            {

                GameObject manager = GameObject.Find("HVRCamera");

                if (manager != null)
                {

                    _instance = manager.AddComponent<HVRGameObjectManager>();
                }
                else
                {
                    HVRLogCore.LOGE(TAG, "can't find HVRCamera, must be some error");
                    Application.Quit();

                }
            }

            return _instance;
        }

        internal int addGameObject(GameObject gb)
        {
            int id = gb.GetInstanceID();

            // Adding the same object again changes nothing and returns the same ID.
            if (gameobjectTable.ContainsKey(id))
            {
                return id;
            }
            gameobjectTable.Add(id, new System.WeakReference(gb));

            return id;
        }

        internal UnityEngine.GameObject getGameObject(int instanceId)
        {
            System.WeakReference weakGb = null;

            if (gameobjectTable.TryGetValue(instanceId, out weakGb))
            {

                if (weakGb != null)
                {
                    UnityEngine.GameObject gb = weakGb.Target as UnityEngine.GameObject;

                    // Unity's null comparison also treats destroyed objects as null, so their
                    // entries are removed here.
                    if (gb == null)
                    {

                        gameobjectTable.Remove(instanceId);
                    }
                    return gb;
                }

                return null;
            }
            else
            {
                return null;
            }
        }
    }
}
