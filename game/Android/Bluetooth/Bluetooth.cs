using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Android.Os;
using Java.Util;
using Android.App;


/// AndroidJNI - The low-level JNI interface for Android plugins
/// http://docs.unity3d.com/ScriptReference/AndroidJNI.html
/// http://docs.unity3d.com/ScriptReference/AndroidJNI.CallObjectMethod.html
/// http://developer.android.com/reference/android/bluetooth/package-summary.html
/// http://developer.android.com/reference/android/bluetooth/BluetoothAdapter.html
/// http://developer.android.com/reference/android/bluetooth/BluetoothAdapter.LeScanCallback.html
/// http://developer.android.com/reference/android/bluetooth/BluetoothDevice.html
/// https://android.googlesource.com/platform/frameworks/base/+/jb-release/core/java/android/bluetooth/BluetoothGatt.java
/// Constants for Bluetooth Low Energy Communication:
///     http://processors.wiki.ti.com/index.php?title=CC2540/CC2541_Bluetooth_Low_Energy_Protocol_Stack

namespace Android.Bluetooth
{
    public class BluetoothAdapter : AndroidPtr
    {
        #region Static

        // https://developer.android.com/reference/android/bluetooth/BluetoothAdapter.html
        protected static string classPath = "android.bluetooth.BluetoothAdapter";

        /// <summary>
        /// The Java class handle is looked up once, the first time this type is used, and is shared
        /// by every static call below.
        /// </summary>
        internal static AndroidJavaClass s_SealedPtr = new AndroidJavaClass(classPath);

        internal static IntPtr s_ImplGetRemoteDevice = NULL_PTR;

        public static BluetoothAdapter GetDefaultAdapter()
        {
            // AndroidJavaObject instances must be created in a thread that has been attached to the current Dalvik instance first
            return new BluetoothAdapter(s_SealedPtr.CallStatic<AndroidJavaObject>("getDefaultAdapter"));
        }

        /// <summary>
        /// public static boolean checkBluetoothAddress (String address)
        /// </summary>
        /// <param name="address"> a Bluetooth MAC address (6 bytes)</param>
        public static bool CheckBluetoothAddress(string address)
        {
            // This checks the address format without needing an adapter instance. Letters in the
            // address must be uppercase to pass.
            return s_SealedPtr.CallStatic<bool>("checkBluetoothAddress", address);
        }

        #endregion

        /// <summary>
        /// Constructor for BluetoothAdapter
        /// </summary>
        /// <param name="javaObj">a android.bluetooth.BluetoothAdapter AndroidJavaObject</param>
        public BluetoothAdapter(AndroidJavaObject javaObj) : base (javaObj)
        {
            // Public method of BluetoothAdapter
            if (s_ImplGetRemoteDevice == NULL_PTR)
            {
                // The method ID is looked up once from the first adapter's class and then reused
                // by every instance. It is only read in GetRemoteDevice, which always runs after a
                // constructor.
                s_ImplGetRemoteDevice = AndroidJNI.GetMethodID(javaObj.GetRawClass(), "getRemoteDevice", "(Ljava/lang/String;)Landroid/bluetooth/BluetoothDevice;");
            }
        }

        /// <summary>
        /// Disable the Bluetooth adapter.
        /// </summary>
        /// <returns>true to indicate that the adapter is disabled</returns>
        /// <returns>false to indicate immediate error</returns>
        public bool Disable()
        {
            // A true result only means the change has begun; the radio switches off
            // asynchronously. Poll IsEnabled to see the final state.
            return m_SealedPtr.Call<bool>("disable");
        }


        /// <summary>
        /// Enable this Bluetooth adapter.
        /// </summary>
        /// <returns>true to indicate that the adapter is enabled</returns>
        /// <returns>false to indicate immediate error</returns>
        public bool Enable()
        {
            // A true result only means the change has begun; the radio switches on asynchronously.
            // Poll IsEnabled to see the final state.
            return m_SealedPtr.Call<bool>("enable");
        }


        /// <summary>
        ///  public String getAddress ()
        /// </summary>
        /// <returns>Address of the Bluetooth adapter</returns>
        public string GetAddress()
        {
            return m_SealedPtr.Call<string>("getAddress");
        }


        /// <summary>
        /// public Set<BluetoothDevice> getBondedDevices ()
        /// </summary>
        /// <param name="deviceList">a list of bonded android.bluetooth.BluetoothDevice</param>
        /// <returns>the list with the bonded devices added</returns>
        public List<BluetoothDevice> GetBondedDevices(List<BluetoothDevice> deviceList = null)
        {
            // A list passed in is appended to, not cleared. Calling twice with the same list adds
            // every bonded device twice.
            if (deviceList == null)
            {
                deviceList = new List<BluetoothDevice>();
            }

            using (AndroidJavaObject setInObj = m_SealedPtr.Call<AndroidJavaObject>("getBondedDevices"))
            {
                // With an empty set no iterator is created, and the list comes back unchanged.
                if (setInObj.Call<int>("size") > 0)
                {
                    using (AndroidJavaObject ite = setInObj.Call<AndroidJavaObject>("iterator"))
                    {
                        while (ite.Call<bool>("hasNext"))
                        {
                            deviceList.Add(new BluetoothDevice(ite.Call<AndroidJavaObject>("next")));
                        }
                    }
                }
            }

            return deviceList;
        }


        /// <summary>
        /// public String getName ()
        /// </summary>
        /// <returns>name of the local Bluetooth adapter</returns>
        public string GetName()
        {
            return m_SealedPtr.Call<string>("getName");
        }


        /// <summary>
        /// public BluetoothDevice getRemoteDevice (String address)
        /// </summary>
        /// <param name="address">a valid Bluetooth MAC address</param>
        /// <returns>device object</returns>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            // A malformed address returns null here and never reaches the Java call.
            if (!CheckBluetoothAddress(address))
            {
                return null;
            }
    
            BluetoothDevice device = null;

            // The argument goes into the shared one-element array just before the call that reads
            // it. GetService and GetCharacteristic reuse the same array, so it only holds this
            // value until the next such call.
            s_Args1[0].l = AndroidJNI.NewStringUTF(address);
            IntPtr devicePtr = AndroidJNI.CallObjectMethod(m_RawPtr, s_ImplGetRemoteDevice, s_Args1);
            AndroidJNI.DeleteLocalRef(s_Args1[0].l);

            // The raw call returns a null pointer when the Java method returned null. In that case
            // no wrapper is built.
            if (devicePtr == NULL_PTR)
            {
                device = null;
            }
            else
            {
                device = new BluetoothDevice(CreateAndroidJavaObject(devicePtr));
                AndroidJNI.DeleteLocalRef(devicePtr);
            }
            return device;
        }

        /// <summary>
        /// Check if the Bluetooth adapter is enabled.
        /// </summary>
        /// <returns>true to indicate adapter is enabled</returns>
        public bool IsEnabled()
        {
            return m_SealedPtr.Call<bool>("isEnabled");
        }


        /// <summary>
        /// Start Bluetooth LE scan. The results of the scan will be reported by the callback.
        /// </summary>
        /// <param name="callback">the LeScanCallback to report scan results</param>
        /// <returns>true, if the scan was started successfully</returns>
        public bool StartLeScan(LeScanCallback callback)
        {
            // The Java wrapper object is what gets registered, not this proxy. StopLeScan must
            // receive the same LeScanCallback so the same wrapper is unregistered.
            return m_SealedPtr.Call<bool>("startLeScan", callback.safeProxy);
        }


        /// <summary>
        /// Stop an ongoing Bluetooth LE scan.
        /// </summary>
        /// <param name="callback">the LeScanCallback used to start the scan</param>
        public void StopLeScan(LeScanCallback callback)
        {
            // This must be the instance passed to StartLeScan; a new LeScanCallback wraps a
            // different Java object and stops nothing.
            m_SealedPtr.Call("stopLeScan", callback.safeProxy);
        }


        /// <summary>
        /// http://developer.android.com/reference/android/bluetooth/BluetoothAdapter.LeScanCallback.html
        /// </summary>
        public class LeScanCallback : AndroidJavaProxy
        {
            public AndroidJavaObject safeProxy;
            public ILeScanCallback callback = null;

            /// <summary>
            /// This proxy implements the nested Java Callback interface. The SafeLeScanCallback
            /// object given to the adapter forwards each scan result into it through setCallback.
            /// </summary>
            public LeScanCallback(ILeScanCallback cb) : base("android.unity.SafeLeScanCallback$Callback")
            {
                callback = cb;

                safeProxy = new AndroidJavaObject("android.unity.SafeLeScanCallback");
                safeProxy.Call("setCallback", this);
            }

            /// <summary>
            /// The name must match the Java interface method exactly, since AndroidJavaProxy
            /// dispatches by name. The call arrives on the Java thread that reports the result, not
            /// necessarily on Unity's main thread.
            /// </summary>
            public void onLeScan(AndroidJavaObject device, int rssi)
            {
                // scanRecord is always null here, so implementations must not rely on it. A new
                // BluetoothDevice wrapper is built for every result, so one device seen twice
                // gives two distinct objects.
                callback.OnLeScan(new BluetoothDevice(device), rssi, null);
            }
        }


        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }
    }

    
    public class BluetoothDevice : AndroidPtr
    {
        public BluetoothDevice(AndroidJavaObject javaObj) : base(javaObj)
        {
        }

        /// <summary>
        /// Connect to the GATT server hosted by this device.
        /// </summary>
        /// <param name="context">the context to connect with; the current Activity if null</param>
        /// <param name="autoConnect">whether to directly connect to the remote device (false) or to automatically connect as soon as the remote device becomes available (true). </param>
        /// <param name="callback">status GATT connection events</param>
        /// <returns>BluetoothGatt object</returns>
        public BluetoothGatt ConnectGatt(AndroidJavaObject context, bool autoConnect, BluetoothGattCallback callback)
        {
            if (context == null)
            {
                // Set context as current Activity
                context = Activity.currentActivity.m_SealedPtr;
            }

            // The wrapper is what connectGatt registers, so events flow through
            // SafeBluetoothGattCallback into the proxy methods below.
            BluetoothGatt gatt = new BluetoothGatt( (m_SealedPtr.Call<AndroidJavaObject>("connectGatt", context, autoConnect, callback.safeProxy)));
            // Events hand the game this wrapper rather than the Java gatt argument. One
            // BluetoothGattCallback therefore serves one connection, and reusing it in another
            // ConnectGatt redirects all its events to the newer BluetoothGatt.
            callback.unityGatt = gatt;

            return gatt;
        }


        /// <summary>
        /// public String getAddress ()
        /// </summary>
        /// <returns>hardware address of this BluetoothDevice. For example, "00:11:22:AA:BB:CC".</returns>
        public string GetAddress()
        {
            return m_SealedPtr.Call<string>("getAddress");
        }


        /// <summary>
        /// public String getName ()
        /// </summary>
        /// <returns>BluetoothDevice name as string</returns>
        public string GetName()
        {
            return m_SealedPtr.Call<string>("getName");
        }


        /// <summary>
        /// public int getBondState ()
        /// </summary>
        /// <returns>bond state</returns>
        public int GetBondState()
        {
            return m_SealedPtr.Call<int>("getBondState");
        }
    }

    
    /// <summary>
    /// This bridges Java GATT events to an IBluetoothGattCallback. The method names must match the
    /// Java callback interface, because AndroidJavaProxy dispatches by name.
    /// </summary>
    public class BluetoothGattCallback : AndroidJavaProxy
    {
        public AndroidJavaObject safeProxy;
        public IBluetoothGattCallback callback = null;
        /// <summary>
        /// This stays null until ConnectGatt assigns it, and it is what every event passes on as
        /// the gatt argument.
        /// </summary>
        internal BluetoothGatt unityGatt = null;

        public BluetoothGattCallback(IBluetoothGattCallback cb) : base("android.unity.SafeBluetoothGattCallback$Callback")
        {
            callback = cb;

            safeProxy = new AndroidJavaObject("android.unity.SafeBluetoothGattCallback");
            safeProxy.Call("setCallback", this);
        }


        /// <summary>
        /// The Java gatt argument is ignored; unityGatt is passed instead. Each event wraps the
        /// characteristic in a new object, so reference equality with earlier wrappers does not
        /// hold.
        /// </summary>
        public void onCharacteristicChanged(AndroidJavaObject gatt, AndroidJavaObject characteristic)
        {
            Log.i("BluetoothGattCallback", "onCharacteristicChanged");
            callback.OnCharacteristicChanged(unityGatt, new BluetoothGattCharacteristic(characteristic));
        }

        public void onCharacteristicRead(AndroidJavaObject gatt, AndroidJavaObject characteristic, int status)
        {
            Log.i("BluetoothGattCallback", "onCharacteristicRead");
            callback.OnCharacteristicRead(unityGatt, new BluetoothGattCharacteristic(characteristic), status);
        }

        public void onConnectionStateChange(AndroidJavaObject gatt, int status, int newState)
        {
            Log.i("BluetoothGattCallback", "onConnectionStateChange");
            callback.OnConnectionStateChange(unityGatt, status, newState);
        }

        public void onServicesDiscovered(AndroidJavaObject gatt, int status)
        {
            Log.i("BluetoothGattCallback", "onServicesDiscovered");
            callback.OnServicesDiscovered(unityGatt, status);
        }
    }

    /// <summary>
    /// public interface BluetoothProfile
    /// </summary>
    public class BluetoothProfile
    {
        /// <summary>
        /// These mirror the Java BluetoothProfile values, and newState arrives as a raw int
        /// compared against them, so they must keep these exact numbers.
        /// </summary>
        public const int STATE_DISCONNECTED     = 0;
        public const int STATE_CONNECTING       = 1;
        public const int STATE_CONNECTED        = 2;
        public const int STATE_DISCONNECTING    = 3;
    }

    public class BluetoothGatt : AndroidPtr
    {
        // From https://android.googlesource.com/platform/frameworks/base/+/jb-release/core/java/android/bluetooth/BluetoothGatt.java
        public const int GATT_SUCCESS                           = 0;
        /// <summary>
        /// The status ints from Java are compared against these, so the values must stay equal to
        /// the Java constants.
        /// </summary>
        public const int GATT_READ_NOT_PERMITTED                = 0x2;
        public const int GATT_WRITE_NOT_PERMITTED               = 0x3;
        public const int GATT_INSUFFICIENT_AUTHENTICATION       = 0x5;
        public const int GATT_REQUEST_NOT_SUPPORTED             = 0x6;
        public const int GATT_INSUFFICIENT_ENCRYPTION           = 0xf;
        public const int GATT_INVALID_OFFSET                    = 0x7;
        public const int GATT_INVALID_ATTRIBUTE_LENGTH          = 0xd;
        public const int GATT_FAILURE                           = 0x101;

        internal static IntPtr s_ImplGetService = NULL_PTR;

        public BluetoothGatt(AndroidJavaObject javaObj) : base(javaObj)
        {
            // Public methods of BluetoothGatt
            if (s_ImplGetService == NULL_PTR)
            {
                // This is cached once from the first BluetoothGatt's class, like the adapter's
                // method ID.
                s_ImplGetService = AndroidJNI.GetMethodID(javaObj.GetRawClass(), "getService", "(Ljava/util/UUID;)Landroid/bluetooth/BluetoothGattService;");
            }
        }

        /// <summary>
        /// close()
        /// </summary>
        public void Close()
        {
            // Call Disconnect before Close. After Close this object must not be used again.
            m_SealedPtr.Call("close");
        }

        /// <summary>
        /// disconnect()
        /// </summary>
        public void Disconnect()
        {
            m_SealedPtr.Call("disconnect");
        }


        /// <summary>
        /// public boolean discoverServices ()
        /// </summary>
        /// <returns>true, if the remote service discovery has been started</returns>
        public bool DiscoverServices()
        {
            // A true result only means discovery has started. Until OnServicesDiscovered reports
            // GATT_SUCCESS, GetService can return null for services the device does offer.
            return m_SealedPtr.Call<bool>("discoverServices");
        }


        /// <summary>
        /// public BluetoothGattService getService (UUID uuid)
        /// </summary>
        /// <param name="uuid">a valid service UUID of a remote service</param>
        /// <returns>the BluetoothGattService, or null if the service is not offered by the remote device</returns>
        public BluetoothGattService GetService(UUID uuid)
        {
            BluetoothGattService service = null;

            // The UUID's raw reference is passed directly, so the uuid object must stay alive
            // until the call returns.
            AndroidPtr.s_Args1[0].l = uuid.m_RawPtr;
            IntPtr servicePtr = AndroidJNI.CallObjectMethod(m_RawPtr, s_ImplGetService, AndroidPtr.s_Args1);

            // A null pointer means the remote device does not offer this service.
            if (servicePtr == NULL_PTR)
            {
                service = null;
            }
            else
            {
                service = new BluetoothGattService(CreateAndroidJavaObject(servicePtr));
                AndroidJNI.DeleteLocalRef(servicePtr);
            }
            return service;
        }


        /// <summary>
        /// public boolean readCharacteristic (BluetoothGattCharacteristic characteristic)
        /// </summary>
        /// <param name="characteristic">characteristic to read from</param>
        /// <returns>true, if the read operation was initiated successfully</returns>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            // The value arrives later through OnCharacteristicRead. Read GetValue there, not right
            // after this call.
            return m_SealedPtr.Call<bool>("readCharacteristic", characteristic.m_SealedPtr);
        }


        /// <summary>
        /// public boolean readDescriptor (BluetoothGattDescriptor descriptor)
        /// </summary>
        /// <param name="descriptor">descriptor to read from</param>
        /// <returns>true, if the read operation was initiated successfully</returns>
        public bool ReadDescriptor(BluetoothGattDescriptor descriptor)
        {
            return m_SealedPtr.Call<bool>("readDescriptor", descriptor.m_SealedPtr);
        }


        /// <summary>
        /// public boolean setCharacteristicNotification (BluetoothGattCharacteristic characteristic, boolean enable)
        /// </summary>
        /// <param name="characteristic">the gatt characteristic</param>
        /// <param name="enable">set to true to enable notification/indication</param>
        /// <returns>true, if the requested notification status was set 
        ///     successfully</returns>
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            // This only enables local delivery of changes. The remote device sends them only after
            // the descriptor is set to ENABLE_NOTIFICATION_VALUE or ENABLE_INDICATION_VALUE and
            // written with WriteDescriptor.
            return m_SealedPtr.Call<bool>("setCharacteristicNotification", characteristic.m_SealedPtr, enable);
        }


        /// <summary>
        /// public boolean writeCharacteristic (BluetoothGattCharacteristic characteristic)
        /// </summary>
        /// <param name="characteristic">characteristic to write on the remote device</param>
        /// <returns>true, if the write operation was initiated successfully</returns>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            // This sends the value stored locally, so call SetValue on the characteristic first. A
            // true result only means the write was queued.
            return m_SealedPtr.Call<bool>("writeCharacteristic", characteristic.m_SealedPtr);
        }
        

        /// <summary>
        /// public boolean writeDescriptor (BluetoothGattDescriptor descriptor)
        /// </summary>
        /// <param name="descriptor">descriptor to write</param>
        /// <returns>true, if the write operation was initiated successfully</returns>
        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            // This sends the descriptor's locally stored value, so call SetValue on the descriptor
            // first.
            return m_SealedPtr.Call<bool>("writeDescriptor", descriptor.m_SealedPtr);
        }
    }


    /// <summary>
    /// These run on the thread the Java side calls from, not necessarily on Unity's main thread.
    /// </summary>
    public interface IBluetoothGattCallback
    {
        /// <summary>
        /// Callback triggered as a result of a remote characteristic notification.
        /// </summary>
        /// <param name="gatt">GATT client the characteristic is associated with</param>
        /// <param name="characteristic">Characteristic that has been updated as a result of a remote notification event.</param>
        void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic);

        /// <summary>
        /// Callback indicating the status of a characteristic read operation.
        /// </summary>
        /// <param name="gatt">GATT client invoked BluetoothGatt.ReadCharacteristic(characteristic)</param>
        /// <param name="characteristic">Characteristic that was read from the associated remote device.</param>
        /// <param name="status">GATT.GATT_SUCCESS if the read operation was completed successfully.</param>
        void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, int status);

        /// <summary>
        /// Callback indicating when GATT client has connected/disconnected to/from a remote GATT server.
        /// </summary>
        /// <param name="gatt">GATT client</param>
        /// <param name="status">Status of the connect or disconnect operation. GATT.GATT_SUCCESS if the operation succeeds.</param>
        /// <param name="newState">Returns the new connection state. Can be one of BluetoothProfile.STATE_DISCONNECTED or BluetoothProfile.STATE_CONNECTED</param>
        void OnConnectionStateChange(BluetoothGatt gatt, int status, int newState);

        /// <summary>
        /// Callback invoked when the list of remote services, characteristics and descriptors for the remote device have been updated, ie new information has been received.
        /// </summary>
        /// <param name="gatt">GATT client invoked BluetoothGatt.DiscoverServices</param>
        /// <param name="status">GATT.GATT_SUCCESS if the remote service discovery has completed.</param>
        void OnServicesDiscovered(BluetoothGatt gatt, int status);
    }


    public class BluetoothGattCharacteristic : AndroidPtr
    {
        public BluetoothGattCharacteristic(AndroidJavaObject javaObj) : base(javaObj)
        {
        }
        
        /// <summary>
        /// public byte[] getValue ()
        /// </summary>
        /// <returns>characteristic value</returns>
        public byte[] GetValue()
        {
            return m_SealedPtr.Call<byte[]>("getValue");
        }


        /// <summary>
        /// public BluetoothGattDescriptor getDescriptor (UUID uuid)
        /// </summary>
        /// <param name="uuid">a valid Descriptor UUID used for this service.</param>
        /// <returns>a valid BluetoothGattDescriptor instance</returns>
        public BluetoothGattDescriptor GetDescriptor(UUID uuid)
        {
            return new BluetoothGattDescriptor(m_SealedPtr.Call<AndroidJavaObject>("getDescriptor", uuid.m_SealedPtr));
        }


        /// <summary>
        /// public boolean setValue (byte[] value)
        /// </summary>
        /// <param name="value">new value for this characteristic</param>
        /// <returns>true on success, false if the locally stored value could not be set</returns>
        public bool SetValue (byte[] value)
        {
            return m_SealedPtr.Call<bool>("setValue", value);
        }    
    }


    public class BluetoothGattDescriptor : AndroidPtr
    {
        // https://developer.android.com/guide/topics/connectivity/bluetooth-le.html
        public static byte[] ENABLE_NOTIFICATION_VALUE = new byte[] { 0x01, 0x00 };
        public static byte[] ENABLE_INDICATION_VALUE = new byte[] { 0x02, 0x00 };
        /// <summary>
        /// A new byte array is zero-filled, giving 0x0000, which turns both notifications and
        /// indications off.
        /// </summary>
        public static byte[] DISABLE_NOTIFICATION_VALUE = new byte[2];

        public BluetoothGattDescriptor(AndroidJavaObject javaObj) : base(javaObj)
        {
        }

        /// <summary>
        /// public byte[] getValue ()
        /// </summary>
        /// <returns>descriptor value</returns>
        public byte[] GetValue()
        {
            return m_SealedPtr.Call<byte[]>("getValue");
        }


        /// <summary>
        /// public boolean setValue (byte[] value)
        /// </summary>
        /// <param name="value">new value for this descriptor</param>
        /// <returns>true on success, false if the locally stored value could not be set</returns>
        public bool SetValue(byte[] value)
        {
            return m_SealedPtr.Call<bool>("setValue", value);
        }
    }


    public class BluetoothGattService : AndroidPtr
    {
        internal static IntPtr s_ImplGetCharacteristic = NULL_PTR;

        public BluetoothGattService(AndroidJavaObject javaObj) : base(javaObj)
        {
            if (s_ImplGetCharacteristic == NULL_PTR)
            {
                // This is cached once from the first service's class and reused by all instances.
                s_ImplGetCharacteristic = AndroidJNI.GetMethodID(javaObj.GetRawClass(), "getCharacteristic", "(Ljava/util/UUID;)Landroid/bluetooth/BluetoothGattCharacteristic;");
            }
        }

        /// <summary>
        /// public BluetoothGattCharacteristic getCharacteristic (UUID uuid)
        /// </summary>
        /// <param name="uuid">a valid characteristic UUID used for this service</param>
        /// <returns>a valid BluetoothGattCharacteristic instance</returns>
        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid)
        {
            BluetoothGattCharacteristic characteristic = null;

            // This uses the shared argument array the same way as GetService, so it is overwritten
            // by the next such call.
            AndroidPtr.s_Args1[0].l = uuid.m_RawPtr;
            IntPtr characteristicPtr = AndroidJNI.CallObjectMethod(m_RawPtr, s_ImplGetCharacteristic, AndroidPtr.s_Args1);

            // A null pointer means the service has no characteristic with this UUID, and null is
            // returned.
            if (characteristicPtr == NULL_PTR)
            {
                characteristic = null;
            }
            else
            {
                characteristic = new BluetoothGattCharacteristic(CreateAndroidJavaObject(characteristicPtr));
                AndroidJNI.DeleteLocalRef(characteristicPtr);
            }

            return characteristic;
        }
    }
}
