/*
 * Bridges Android broadcasts into C#: BroadcastReceiver implements a Java callback interface and
 * hands itself to a SafeBroadcastReceiver object, and its onReceive calls are forwarded to the
 * IBroadcastReceiver passed in.
 */
using UnityEngine;

namespace Android.Content
{
    public interface IBroadcastReceiver
    {
        void OnReceive(AndroidJavaObject context, AndroidJavaObject intent);
    }
    public class BroadcastReceiver : AndroidJavaProxy
    {
        public AndroidJavaObject safeProxy;

        public IBroadcastReceiver callback;

        public BroadcastReceiver(IBroadcastReceiver cb) : base("android.unity.SafeBroadcastReceiver$Callback")
        {
            callback = cb;
            safeProxy = new AndroidJavaObject("android.unity.SafeBroadcastReceiver");
            // safeProxy is what Activity.RegisterReceiver registers, and this proxy is handed to
            // it as its callback.
            safeProxy.Call("setCallback", this);
        }
        public void onReceive(AndroidJavaObject context, AndroidJavaObject intent)
        {
            callback.OnReceive(context,intent);
        }
    }

    public class Context
    {
        public const string USB_SERVICE = "usb";
    }
}
