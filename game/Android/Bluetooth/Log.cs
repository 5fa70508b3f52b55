/*
 * Routes the plug-in's info messages to android.util.Log through one class handle; i hands back
 * the int Java's Log.i returns.
 */
using UnityEngine;

namespace Android.Bluetooth
{
    /// <summary>
    /// The plug-in's logger over android.util.Log.
    /// </summary>
    public static class Log
    {
        internal static AndroidJavaClass s_SealedPtr = new AndroidJavaClass("android.util.Log");

        public static int i(string tag, string msg)
        {
            return s_SealedPtr.CallStatic<int>("i", tag, msg);
        }
    }
}
