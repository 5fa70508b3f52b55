/*
 * Wraps the Unity player's current Android activity as a lazily created singleton and routes
 * broadcast receiver registration through a static android.unity.SafeApi helper object, passing it
 * the activity's Java object and the receiver's proxy.
 */
using UnityEngine;
using Android.Os;

namespace Android.App
{
    public class Activity : AndroidPtr
    {
        protected static Activity s_Current;
        public static AndroidJavaObject s_SafeApi;
        /// <summary>
        /// The first read creates both s_SafeApi and s_Current; later reads return the cached
        /// activity.
        /// </summary>
        public static Activity currentActivity
        {
            get
            {
                if(s_SafeApi==null)
                {
                    s_SafeApi = new AndroidJavaObject("android.unity.SafeApi");
                }
                if (s_Current == null)
                {
                    using (AndroidJavaClass unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        s_Current = new Activity(unityActivity.GetStatic<AndroidJavaObject>("currentActivity"));
                    }
                }
                return s_Current;
            }
        }
        public Activity(AndroidJavaObject javaObj) : base(javaObj)
        {

        }
        /// <summary>
        /// currentActivity must have been read first, because s_SafeApi is only created in that
        /// getter. Always returns null.
        /// </summary>
        public AndroidJavaObject RegisterReceiver(Android.Content.BroadcastReceiver receiver, AndroidJavaObject filter)
        {
            s_SafeApi.CallStatic("registerReceiver", m_SealedPtr, receiver.safeProxy, filter);
            return null;
        }
        public string GetPackageName()
        {
            return m_SealedPtr.Call<string>("getPackageName");
        }
    }
}
