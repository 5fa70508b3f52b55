// Stand-in for the phone behind the Java side: its Bluetooth radio and the peripherals in range, the USB devices plugged in, the user's answers, and broadcast delivery.
using System.Collections.Generic;

namespace JavaSide
{
    /// <summary>
    /// The simulated phone that examples and tests set up. The app's own state (its registered
    /// receivers) lives as long as the process; Reset puts the hardware back as it started.
    /// </summary>
    public static class Phone
    {
        /// <summary>Guards the USB state; transfers wait on it for what a device sends.</summary>
        internal static readonly object Usb = new object();
        /// <summary>The app's main thread, where broadcasts are received.</summary>
        internal static readonly Looper Main = Looper.Start("main");
        /// <summary>The Bluetooth stack's thread, where GATT operations run and report.</summary>
        internal static readonly Looper Bluetooth = Looper.Start("binder");

        public static string PackageName;
        public static string BluetoothName;
        public static string BluetoothAddress;
        public static bool BluetoothEnabled;

        static readonly List<Peripheral> s_Peripherals = new List<Peripheral>();
        static readonly List<BluetoothGatt> s_Gatts = new List<BluetoothGatt>();
        static readonly List<UsbDevice> s_UsbDevices = new List<UsbDevice>();
        static readonly List<UsbDevice> s_UsbPermitted = new List<UsbDevice>();
        static readonly List<KeyValuePair<UsbDevice, PendingIntent>> s_UsbAsked = new List<KeyValuePair<UsbDevice, PendingIntent>>();
        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> s_Receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        static Phone()
        {
            Reset();
        }

        public static void Reset()
        {
            PackageName = "com.example.game";
            BluetoothName = "Phone";
            BluetoothAddress = "00:11:22:AA:BB:CC";
            BluetoothEnabled = true;
            lock (s_Peripherals)
            {
                s_Peripherals.Clear();
                s_Gatts.Clear();
            }
            lock (Usb)
            {
                s_UsbDevices.Clear();
                s_UsbPermitted.Clear();
                s_UsbAsked.Clear();
            }
        }

        /// <summary>Returns once the broadcasts and Bluetooth reports sent so far have been delivered.</summary>
        public static void Idle()
        {
            Bluetooth.Sync();
            Main.Sync();
        }

        // Bluetooth

        public static void Add(Peripheral peripheral)
        {
            lock (s_Peripherals)
                s_Peripherals.Add(peripheral);
        }

        internal static List<Peripheral> Peripherals()
        {
            lock (s_Peripherals)
                return new List<Peripheral>(s_Peripherals);
        }

        internal static Peripheral Find(string address)
        {
            lock (s_Peripherals)
                return s_Peripherals.Find(p => p.Address == address);
        }

        internal static void Connect(BluetoothGatt gatt)
        {
            lock (s_Peripherals)
                s_Gatts.Add(gatt);
        }

        internal static void Disconnect(BluetoothGatt gatt)
        {
            lock (s_Peripherals)
                s_Gatts.Remove(gatt);
        }

        internal static List<BluetoothGatt> Gatts(string address)
        {
            lock (s_Peripherals)
                return s_Gatts.FindAll(g => g.address == address);
        }

        // USB

        /// <summary>Plugs the device in; the system broadcasts USB_DEVICE_ATTACHED.</summary>
        public static void Attach(UsbDevice device)
        {
            lock (Usb)
                s_UsbDevices.Add(device);
            Broadcast(new Intent("android.hardware.usb.action.USB_DEVICE_ATTACHED").putExtra("device", device));
        }

        /// <summary>Unplugs the device: its permission goes; the system broadcasts USB_DEVICE_DETACHED.</summary>
        public static void Detach(UsbDevice device)
        {
            lock (Usb)
            {
                s_UsbDevices.Remove(device);
                s_UsbPermitted.Remove(device);
                s_UsbAsked.RemoveAll(a => a.Key == device);
                System.Threading.Monitor.PulseAll(Usb);
            }
            Broadcast(new Intent("android.hardware.usb.action.USB_DEVICE_DETACHED").putExtra("device", device));
        }

        /// <summary>The user answers every permission dialog that is open, in order.</summary>
        public static void AnswerUsbPermission(bool grant)
        {
            List<KeyValuePair<UsbDevice, PendingIntent>> asked;
            lock (Usb)
            {
                asked = new List<KeyValuePair<UsbDevice, PendingIntent>>(s_UsbAsked);
                s_UsbAsked.Clear();
                if (grant)
                    foreach (KeyValuePair<UsbDevice, PendingIntent> a in asked)
                        if (!s_UsbPermitted.Contains(a.Key))
                            s_UsbPermitted.Add(a.Key);
            }
            foreach (KeyValuePair<UsbDevice, PendingIntent> a in asked)
                a.Value.Send("device", a.Key, "permission", grant);
        }

        internal static List<UsbDevice> UsbDevices()
        {
            lock (Usb)
                return new List<UsbDevice>(s_UsbDevices);
        }

        internal static bool IsAttached(UsbDevice device)
        {
            lock (Usb)
                return s_UsbDevices.Contains(device);
        }

        internal static bool HasPermission(UsbDevice device)
        {
            lock (Usb)
                return s_UsbPermitted.Contains(device);
        }

        /// <summary>A device already permitted is answered at once, as on Android; otherwise a dialog opens.</summary>
        internal static void AskPermission(UsbDevice device, PendingIntent pi)
        {
            lock (Usb)
            {
                if (!s_UsbPermitted.Contains(device))
                {
                    s_UsbAsked.Add(new KeyValuePair<UsbDevice, PendingIntent>(device, pi));
                    return;
                }
            }
            pi.Send("device", device, "permission", true);
        }

        // Broadcasts

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_Receivers)
                s_Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
        }

        /// <summary>Delivers the intent on the main thread to every receiver whose filter has its action.</summary>
        internal static void Broadcast(Intent intent)
        {
            lock (s_Receivers)
                foreach (KeyValuePair<BroadcastReceiver, IntentFilter> r in s_Receivers)
                    if (r.Value.hasAction(intent.getAction()))
                    {
                        BroadcastReceiver receiver = r.Key;
                        Main.Post(() => receiver.onReceive(UnityPlayer.currentActivity, intent));
                    }
        }
    }
}
