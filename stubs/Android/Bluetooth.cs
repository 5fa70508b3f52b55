// Stand-in for Android's Bluetooth LE client (android.bluetooth.*) and the plug-in's SafeLeScanCallback and SafeBluetoothGattCallback, over simulated peripherals.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace JavaSide
{
    /// <summary>
    /// A simulated BLE peripheral in the phone's radio range (add it with Phone.Add). Its
    /// attributes hold the peripheral's own values; a connected phone reads and writes them.
    /// </summary>
    public class Peripheral
    {
        public readonly string Address;
        public string Name;
        public int BondState = BluetoothDevice.BOND_NONE;
        public bool Advertising = true;
        public int Rssi = -60;
        public readonly List<Service> Services = new List<Service>();

        public Peripheral(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public Service AddService(string uuid)
        {
            Service s = new Service(this, uuid);
            Services.Add(s);
            return s;
        }

        public class Service
        {
            public readonly Peripheral Peripheral;
            public readonly UUID Uuid;
            public readonly List<Characteristic> Characteristics = new List<Characteristic>();

            internal Service(Peripheral peripheral, string uuid) { Peripheral = peripheral; Uuid = UUID.fromString(uuid); }

            public Characteristic AddCharacteristic(string uuid, params byte[] value)
            {
                Characteristic c = new Characteristic(this, uuid, value);
                Characteristics.Add(c);
                return c;
            }
        }

        public class Characteristic
        {
            public readonly Service Service;
            public readonly UUID Uuid;
            public byte[] Value;
            public readonly List<Descriptor> Descriptors = new List<Descriptor>();

            internal Characteristic(Service service, string uuid, byte[] value) { Service = service; Uuid = UUID.fromString(uuid); Value = value; }

            public Descriptor AddDescriptor(string uuid, params byte[] value)
            {
                Descriptor d = new Descriptor(uuid, value);
                Descriptors.Add(d);
                return d;
            }

            /// <summary>The peripheral changes the value and notifies the phones that subscribed to it.</summary>
            public void Notify(params byte[] value)
            {
                Value = value;
                foreach (BluetoothGatt gatt in Phone.Gatts(Service.Peripheral.Address))
                    gatt.Notify(this);
            }
        }

        public class Descriptor
        {
            public readonly UUID Uuid;
            public byte[] Value;

            internal Descriptor(string uuid, byte[] value) { Uuid = UUID.fromString(uuid); Value = value; }
        }
    }

    [JavaClass("android.bluetooth.BluetoothAdapter")]
    public class BluetoothAdapter : JObject
    {
        static readonly BluetoothAdapter s_Default = new BluetoothAdapter();
        readonly Dictionary<LeScanCallback, Scan> m_Scans = new Dictionary<LeScanCallback, Scan>();

        public static BluetoothAdapter getDefaultAdapter() { return s_Default; }

        public static bool checkBluetoothAddress(string address)
        {
            if (address == null || address.Length != 17)
                return false;
            for (int i = 0; i < 17; i++)
            {
                char c = address[i];
                if (i % 3 == 2 ? c != ':' : !(c >= '0' && c <= '9' || c >= 'A' && c <= 'F'))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// enable and disable switch the state at once in this stub; on Android the adapter changes
        /// state asynchronously, so isEnabled does not turn true or false right after the call.
        /// </summary>
        public bool enable() { Phone.BluetoothEnabled = true; return true; }
        public bool disable() { Phone.BluetoothEnabled = false; return true; }
        public bool isEnabled() { return Phone.BluetoothEnabled; }
        public string getName() { return Phone.BluetoothName; }
        public string getAddress() { return Phone.BluetoothAddress; }

        public HashSet getBondedDevices()
        {
            List<object> bonded = new List<object>();
            if (Phone.BluetoothEnabled)
                foreach (Peripheral p in Phone.Peripherals())
                    if (p.BondState == BluetoothDevice.BOND_BONDED)
                        bonded.Add(new BluetoothDevice(p.Address));
            return new HashSet(bonded);
        }

        public BluetoothDevice getRemoteDevice(string address)
        {
            if (!checkBluetoothAddress(address))
                throw new Exception("java.lang.IllegalArgumentException: " + address + " is not a valid Bluetooth address");
            return new BluetoothDevice(address);
        }

        public bool startLeScan(LeScanCallback callback)
        {
            if (!Phone.BluetoothEnabled)
                return false;
            lock (m_Scans)
            {
                if (m_Scans.ContainsKey(callback))
                    return false;
                m_Scans.Add(callback, new Scan(callback));
            }
            return true;
        }

        public void stopLeScan(LeScanCallback callback)
        {
            Scan scan;
            lock (m_Scans)
                m_Scans.Remove(callback, out scan);
            if (scan != null)
                scan.Stop();
        }

        /// <summary>The radio: reports each advertising peripheral to the callback, again and again, until stopped.</summary>
        sealed class Scan
        {
            readonly LeScanCallback m_Callback;
            readonly Thread m_Thread;
            volatile bool m_Stopped;

            public Scan(LeScanCallback callback)
            {
                m_Callback = callback;
                m_Thread = new Thread(Run) { Name = "radio", IsBackground = true };
                m_Thread.Start();
            }

            void Run()
            {
                while (!m_Stopped)
                {
                    foreach (Peripheral p in Phone.Peripherals())
                    {
                        if (m_Stopped)
                            return;
                        if (p.Advertising)
                            m_Callback.onLeScan(new BluetoothDevice(p.Address), p.Rssi, ScanRecord(p.Name));
                    }
                    Thread.Sleep(50);
                }
            }

            /// <summary>The advertisement: a complete local name.</summary>
            static byte[] ScanRecord(string name)
            {
                byte[] text = Encoding.UTF8.GetBytes(name ?? "");
                byte[] record = new byte[text.Length + 2];
                record[0] = (byte)(text.Length + 1);
                record[1] = 0x09;
                text.CopyTo(record, 2);
                return record;
            }

            public void Stop()
            {
                m_Stopped = true;
                if (Thread.CurrentThread != m_Thread)
                    m_Thread.Join();
            }
        }
    }

    [JavaClass("android.bluetooth.BluetoothAdapter$LeScanCallback")]
    public interface LeScanCallback
    {
        void onLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
    }

    [JavaClass("android.unity.SafeLeScanCallback")]
    public class SafeLeScanCallback : JObject, LeScanCallback
    {
        Proxy m_Callback;

        public void setCallback(Proxy callback) { m_Callback = callback; }

        public void onLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            if (m_Callback != null)
                m_Callback.invoke("onLeScan", device, rssi);
        }
    }

    [JavaClass("android.bluetooth.BluetoothDevice")]
    public class BluetoothDevice : JObject
    {
        public const int BOND_NONE = 10;
        public const int BOND_BONDED = 12;

        readonly string m_Address;

        internal BluetoothDevice(string address) { m_Address = address; }

        public string getAddress() { return m_Address; }

        public string getName()
        {
            Peripheral p = Phone.Find(m_Address);
            return p == null ? null : p.Name;
        }

        public int getBondState()
        {
            Peripheral p = Phone.Find(m_Address);
            return p == null ? BOND_NONE : p.BondState;
        }

        public BluetoothGatt connectGatt(Activity context, bool autoConnect, BluetoothGattCallback callback)
        {
            // The context and autoConnect arguments are ignored: the stub makes one attempt after
            // ConnectionTime and reports failure if the peripheral is gone or not advertising,
            // whereas Android with autoConnect true keeps waiting for the device to come into
            // range.
            return new BluetoothGatt(m_Address, callback);
        }
    }

    [JavaClass("android.bluetooth.BluetoothGattCallback")]
    public abstract class BluetoothGattCallback : JObject
    {
        public virtual void onConnectionStateChange(BluetoothGatt gatt, int status, int newState) { }
        public virtual void onServicesDiscovered(BluetoothGatt gatt, int status) { }
        public virtual void onCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, int status) { }
        public virtual void onCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
    }

    [JavaClass("android.unity.SafeBluetoothGattCallback")]
    public class SafeBluetoothGattCallback : BluetoothGattCallback
    {
        Proxy m_Callback;

        public void setCallback(Proxy callback) { m_Callback = callback; }

        public override void onConnectionStateChange(BluetoothGatt gatt, int status, int newState) { Forward("onConnectionStateChange", gatt, status, newState); }
        public override void onServicesDiscovered(BluetoothGatt gatt, int status) { Forward("onServicesDiscovered", gatt, status); }
        public override void onCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, int status) { Forward("onCharacteristicRead", gatt, characteristic, status); }
        public override void onCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { Forward("onCharacteristicChanged", gatt, characteristic); }

        void Forward(string method, params object[] args)
        {
            if (m_Callback != null)
                m_Callback.invoke(method, args);
        }
    }

    /// <summary>
    /// A GATT client connection. Its operations run in order on the Bluetooth stack's thread and
    /// report to the callback from there, as on a phone.
    /// </summary>
    [JavaClass("android.bluetooth.BluetoothGatt")]
    public class BluetoothGatt : JObject
    {
        public const int GATT_SUCCESS = 0;
        public const int GATT_ERROR = 133;
        const int ConnectionTime = 100;
        static readonly UUID CLIENT_CHARACTERISTIC_CONFIG = UUID.fromString("00002902-0000-1000-8000-00805f9b34fb");

        internal readonly string address;
        BluetoothGattCallback m_Callback;
        volatile bool m_Connected;
        List<BluetoothGattService> m_Services = new List<BluetoothGattService>();
        readonly HashSet<BluetoothGattCharacteristic> m_Notifying = new HashSet<BluetoothGattCharacteristic>();

        internal BluetoothGatt(string address, BluetoothGattCallback callback)
        {
            this.address = address;
            m_Callback = callback;
            Phone.Connect(this);
            // A link takes a while to come up, so the state is reported after connectGatt has returned.
            Task.Delay(ConnectionTime).ContinueWith(t => Post(() =>
            {
                Peripheral p = Phone.Find(address);
                m_Connected = p != null && p.Advertising;
                m_Callback.onConnectionStateChange(this, m_Connected ? GATT_SUCCESS : GATT_ERROR, m_Connected ? 2 : 0);
            }));
        }

        /// <summary>Runs on the Bluetooth stack's thread, unless the client was closed by then.</summary>
        void Post(Action action)
        {
            Phone.Bluetooth.Post(() => { if (m_Callback != null) action(); });
        }

        static byte[] Copy(byte[] value) { return value == null ? null : (byte[])value.Clone(); }

        public bool discoverServices()
        {
            if (!m_Connected)
                return false;
            Post(() =>
            {
                m_Services = Phone.Find(address).Services.ConvertAll(s => new BluetoothGattService(s));
                m_Callback.onServicesDiscovered(this, GATT_SUCCESS);
            });
            return true;
        }

        public BluetoothGattService getService(UUID uuid)
        {
            return m_Services.Find(s => s.server.Uuid.Equals(uuid));
        }

        /// <summary>
        /// The stub queues each request and accepts a new one at once, and has no characteristic
        /// properties to check; Android returns false while another GATT operation is still pending
        /// and refuses a read or write that the characteristic's properties do not allow.
        /// </summary>
        public bool readCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!m_Connected)
                return false;
            Post(() =>
            {
                characteristic.value = Copy(characteristic.server.Value);
                m_Callback.onCharacteristicRead(this, characteristic, GATT_SUCCESS);
            });
            return true;
        }

        /// <summary>
        /// A write here finishes with no onCharacteristicWrite callback, which Android sends when
        /// the peripheral answers; the callback class in this stub has no such method.
        /// </summary>
        public bool writeCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            byte[] value = Copy(characteristic.value);
            if (!m_Connected || value == null)
                return false;
            Post(() => characteristic.server.Value = value);
            return true;
        }

        /// <summary>
        /// Descriptor reads and writes likewise report nothing to the callback, where Android calls
        /// onDescriptorRead and onDescriptorWrite.
        /// </summary>
        public bool readDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (!m_Connected)
                return false;
            Post(() => descriptor.value = Copy(descriptor.server.Value));
            return true;
        }

        public bool writeDescriptor(BluetoothGattDescriptor descriptor)
        {
            byte[] value = Copy(descriptor.value);
            if (!m_Connected || value == null)
                return false;
            Post(() => descriptor.server.Value = value);
            return true;
        }

        public bool setCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (!m_Connected)
                return false;
            lock (m_Notifying)
                if (enable)
                    m_Notifying.Add(characteristic);
                else
                    m_Notifying.Remove(characteristic);
            return true;
        }

        /// <summary>A notification from the peripheral: delivered if this client enabled it and its configuration descriptor asks for it.</summary>
        internal void Notify(Peripheral.Characteristic server)
        {
            Post(() =>
            {
                Peripheral.Descriptor config = server.Descriptors.Find(d => d.Uuid.Equals(CLIENT_CHARACTERISTIC_CONFIG));
                if (!m_Connected || config == null || config.Value == null || config.Value.Length == 0 || (config.Value[0] & 3) == 0)
                    return;
                foreach (BluetoothGattService s in m_Services)
                    foreach (BluetoothGattCharacteristic c in s.characteristics)
                        lock (m_Notifying)
                            if (c.server == server && m_Notifying.Contains(c))
                            {
                                c.value = Copy(server.Value);
                                m_Callback.onCharacteristicChanged(this, c);
                            }
            });
        }

        public void disconnect()
        {
            Post(() =>
            {
                if (!m_Connected)
                    return;
                m_Connected = false;
                m_Callback.onConnectionStateChange(this, GATT_SUCCESS, 0);
            });
        }

        public void close()
        {
            m_Callback = null;
            m_Connected = false;
            Phone.Disconnect(this);
        }
    }

    [JavaClass("android.bluetooth.BluetoothGattService")]
    public class BluetoothGattService : JObject
    {
        internal readonly Peripheral.Service server;
        internal readonly List<BluetoothGattCharacteristic> characteristics;

        internal BluetoothGattService(Peripheral.Service server)
        {
            this.server = server;
            characteristics = server.Characteristics.ConvertAll(c => new BluetoothGattCharacteristic(c));
        }

        public BluetoothGattCharacteristic getCharacteristic(UUID uuid)
        {
            return characteristics.Find(c => c.server.Uuid.Equals(uuid));
        }
    }

    /// <summary>The phone's copy of a peripheral's characteristic; its value is the local one.</summary>
    [JavaClass("android.bluetooth.BluetoothGattCharacteristic")]
    public class BluetoothGattCharacteristic : JObject
    {
        internal readonly Peripheral.Characteristic server;
        internal readonly List<BluetoothGattDescriptor> descriptors;
        internal volatile byte[] value;

        internal BluetoothGattCharacteristic(Peripheral.Characteristic server)
        {
            this.server = server;
            descriptors = server.Descriptors.ConvertAll(d => new BluetoothGattDescriptor(d));
        }

        public byte[] getValue() { return value; }
        public bool setValue(byte[] value) { this.value = value; return true; }

        public BluetoothGattDescriptor getDescriptor(UUID uuid)
        {
            return descriptors.Find(d => d.server.Uuid.Equals(uuid));
        }
    }

    [JavaClass("android.bluetooth.BluetoothGattDescriptor")]
    public class BluetoothGattDescriptor : JObject
    {
        internal readonly Peripheral.Descriptor server;
        internal volatile byte[] value;

        internal BluetoothGattDescriptor(Peripheral.Descriptor server) { this.server = server; }

        public byte[] getValue() { return value; }
        public bool setValue(byte[] value) { this.value = value; return true; }
    }
}
