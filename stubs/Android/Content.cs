// Stand-in for Android's activity and broadcasts: com.unity3d.player.UnityPlayer, android.app.Activity, android.content.Intent/IntentFilter/BroadcastReceiver, android.app.PendingIntent, and the plug-in's SafeApi and SafeBroadcastReceiver.
using System.Collections.Generic;

namespace JavaSide
{
    [JavaClass("com.unity3d.player.UnityPlayer")]
    public class UnityPlayer : JObject
    {
        public static Activity currentActivity = new Activity();
    }

    [JavaClass("android.app.Activity")]
    public class Activity : JObject
    {
        static readonly UsbManager s_UsbManager = new UsbManager();

        internal Activity() { }

        /// <summary>
        /// Only "usb" gives a service in this stub; Android's Activity also returns its other
        /// system services, such as "alarm".
        /// </summary>
        public object getSystemService(string name) { return name == "usb" ? s_UsbManager : null; }
        public string getPackageName() { return Phone.PackageName; }
        /// <summary>
        /// Android's registerReceiver returns the current sticky Intent, or null; this stub returns
        /// nothing.
        /// </summary>
        public void registerReceiver(BroadcastReceiver receiver, IntentFilter filter) { Phone.Register(receiver, filter); }
    }

    [JavaClass("android.content.Intent")]
    public class Intent : JObject
    {
        readonly string m_Action;
        readonly Dictionary<string, object> m_Extras = new Dictionary<string, object>();

        public Intent(string action) { m_Action = action; }

        public string getAction() { return m_Action; }

        public Intent putExtra(string name, object value)
        {
            m_Extras[name] = value;
            return this;
        }

        public object getParcelableExtra(string name)
        {
            object value;
            m_Extras.TryGetValue(name, out value);
            return value;
        }

        public bool getBooleanExtra(string name, bool defaultValue)
        {
            object value;
            return m_Extras.TryGetValue(name, out value) && value is bool ? (bool)value : defaultValue;
        }

        internal Intent Copy()
        {
            Intent copy = new Intent(m_Action);
            foreach (KeyValuePair<string, object> e in m_Extras)
                copy.m_Extras.Add(e.Key, e.Value);
            return copy;
        }
    }

    [JavaClass("android.content.IntentFilter")]
    public class IntentFilter : JObject
    {
        readonly List<string> m_Actions = new List<string>();

        public IntentFilter(string action) { m_Actions.Add(action); }

        public void addAction(string action) { m_Actions.Add(action); }
        public bool hasAction(string action) { return m_Actions.Contains(action); }
    }

    [JavaClass("android.app.PendingIntent")]
    public class PendingIntent : JObject
    {
        readonly Intent m_Intent;

        PendingIntent(Intent intent) { m_Intent = intent; }

        /// <summary>
        /// This stub ignores requestCode and flags and makes a new object each call; Android uses
        /// them to match, reuse or update an existing PendingIntent.
        /// </summary>
        public static PendingIntent getBroadcast(Activity context, int requestCode, Intent intent, int flags) { return new PendingIntent(intent); }

        /// <summary>Broadcasts a copy of the intent with the extras filled in.</summary>
        internal void Send(string name1, object value1, string name2, object value2)
        {
            Phone.Broadcast(m_Intent.Copy().putExtra(name1, value1).putExtra(name2, value2));
        }
    }

    [JavaClass("android.content.BroadcastReceiver")]
    public abstract class BroadcastReceiver : JObject
    {
        public abstract void onReceive(Activity context, Intent intent);
    }

    [JavaClass("android.unity.SafeBroadcastReceiver")]
    public class SafeBroadcastReceiver : BroadcastReceiver
    {
        Proxy m_Callback;

        public void setCallback(Proxy callback) { m_Callback = callback; }

        public override void onReceive(Activity context, Intent intent)
        {
            if (m_Callback != null)
                m_Callback.invoke("onReceive", context, intent);
        }
    }

    [JavaClass("android.unity.SafeApi")]
    public class SafeApi : JObject
    {
        public static void registerReceiver(Activity activity, BroadcastReceiver receiver, IntentFilter filter)
        {
            activity.registerReceiver(receiver, filter);
        }
    }
}
