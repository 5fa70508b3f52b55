// Example for the plug-in library (001-003): a game script that talks to a Bluetooth LE peripheral
// and a USB device through the wrappers, run against the simulated phone of the Java-side stand-in.
using System;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Hardware.Usb;
using Android.Os;
using Java.Nio;
using Java.Util;
using Sim = JavaSide;

/// <summary>
/// The script is both the LE scan callback and the GATT callback; the callbacks only store what
/// they receive in the volatile fields below, and each step of the script polls those fields
/// through Wait before going on.
/// </summary>
class Example : BluetoothAdapter.ILeScanCallback, IBluetoothGattCallback
{
    const string ThermometerService = "0000ffe0-0000-1000-8000-00805f9b34fb";
    const string Temperature = "0000ffe1-0000-1000-8000-00805f9b34fb";
    const string ClientConfig = "00002902-0000-1000-8000-00805f9b34fb";

    volatile BluetoothDevice m_Found;
    /// <summary>
    /// Stays -1 until the first OnConnectionStateChange stores a real state.
    /// </summary>
    volatile int m_State = -1;
    volatile bool m_Discovered;
    volatile byte[] m_Read;
    volatile byte[] m_Changed;

    static void Main()
    {
        // The hardware: a BLE thermometer in range and a USB device with one bulk interface.
        Sim.Peripheral thermometer = new Sim.Peripheral("C4:7C:8D:6A:10:01", "Thermometer");
        Sim.Peripheral.Characteristic temperature = thermometer.AddService(ThermometerService).AddCharacteristic(Temperature, 21);
        // The Client Configuration descriptor must exist on the peripheral, because Bluetooth
        // looks it up by UUID to turn notifications on.
        temperature.AddDescriptor(ClientConfig, 0, 0);
        Sim.Phone.Add(thermometer);
        // By the USB standard, bit 7 of an endpoint address marks an IN endpoint, so 0x81 reads
        // from the device and 0x02 writes to it.
        Sim.UsbEndpoint bulkIn = new Sim.UsbEndpoint(0x81, 2), bulkOut = new Sim.UsbEndpoint(0x02, 2);
        Sim.UsbDevice gadget = new Sim.UsbDevice("/dev/bus/usb/001/004", 0x1234, 0x5678, 0xff, 0, 0, new Sim.UsbInterface(0xff, 0x42, 1, bulkIn, bulkOut));
        Sim.Phone.Attach(gadget);

        // The three parts run one after another; a Wait that runs out throws TimeoutException and
        // ends Main.
        Example script = new Example();
        script.Bluetooth(temperature);
        Usb(gadget, bulkIn, bulkOut);
        Helpers();
    }

    void Bluetooth(Sim.Peripheral.Characteristic temperature)
    {
        BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAdapter();
        Console.WriteLine("adapter: " + adapter.GetName() + " " + adapter.GetAddress() + " enabled=" + adapter.IsEnabled());

        // The same wrapper instance is kept so that it can be handed to StopLeScan.
        BluetoothAdapter.LeScanCallback scan = new BluetoothAdapter.LeScanCallback(this);
        Console.WriteLine("scan started: " + adapter.StartLeScan(scan));
        Wait(() => m_Found != null);
        adapter.StopLeScan(scan);
        Console.WriteLine("found: " + m_Found.GetName() + " " + m_Found.GetAddress() + " bond state " + m_Found.GetBondState());

        BluetoothGatt gatt = m_Found.ConnectGatt(null, false, new BluetoothGattCallback(this));
        // This one wait covers both connecting and discovery, since discovery is only started from
        // OnConnectionStateChange.
        Wait(() => m_Discovered);
        BluetoothGattCharacteristic characteristic = gatt.GetService(UUID.FromString(ThermometerService)).GetCharacteristic(UUID.FromString(Temperature));

        gatt.ReadCharacteristic(characteristic);
        Wait(() => m_Read != null);
        Console.WriteLine("read: " + m_Read[0]);

        // The byte cast wraps, so a read of 254 would give a set point of 2.
        byte setPoint = (byte)(m_Read[0] + 4);
        characteristic.SetValue(new byte[] { setPoint });
        gatt.WriteCharacteristic(characteristic);
        // Cleared before the next read is issued, so a callback that comes quickly can't be wiped
        // out, and the wait below sees only the new value.
        m_Read = null;
        gatt.ReadCharacteristic(characteristic);
        Wait(() => m_Read != null);
        Console.WriteLine("wrote " + setPoint + ", the peripheral holds " + temperature.Value[0] + ", read back: " + m_Read[0]);

        // Notifications need both the local switch and the Client Configuration value written to
        // the peripheral's descriptor.
        gatt.SetCharacteristicNotification(characteristic, true);
        BluetoothGattDescriptor config = characteristic.GetDescriptor(UUID.FromString(ClientConfig));
        config.SetValue(BluetoothGattDescriptor.ENABLE_NOTIFICATION_VALUE);
        gatt.WriteDescriptor(config);
        // The simulated peripheral pushes 27, which arrives through OnCharacteristicChanged.
        temperature.Notify(27);
        Wait(() => m_Changed != null);
        Console.WriteLine("notified: " + m_Changed[0]);

        gatt.Disconnect();
        // Close comes only after the disconnected state has been reported.
        Wait(() => m_State == BluetoothProfile.STATE_DISCONNECTED);
        gatt.Close();
    }

    public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
    {
        // Only the first sighting is logged, but every report overwrites m_Found.
        if (m_Found == null)
            Console.WriteLine("scan: " + device.GetAddress() + " rssi " + rssi);
        m_Found = device;
    }

    public void OnConnectionStateChange(BluetoothGatt gatt, int status, int newState)
    {
        Console.WriteLine("connection state: " + newState + " status " + status);
        m_State = newState;
        if (newState == BluetoothProfile.STATE_CONNECTED)
            gatt.DiscoverServices();
    }

    /// <summary>
    /// On a failed discovery m_Discovered stays false, so the script's wait times out.
    /// </summary>
    public void OnServicesDiscovered(BluetoothGatt gatt, int status) { m_Discovered = status == BluetoothGatt.GATT_SUCCESS; }
    public void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, int status) { m_Read = characteristic.GetValue(); }
    public void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { m_Changed = characteristic.GetValue(); }

    static void Usb(Sim.UsbDevice gadget, Sim.UsbEndpoint bulkIn, Sim.UsbEndpoint bulkOut)
    {
        UsbManager usb = UsbManager.main;
        bool detached = false;
        // The handler sets a captured local that the final wait polls after Detach.
        usb.onUsbDeviceDetached += d => { Console.WriteLine("detached: " + d.GetDeviceName()); detached = true; };

        UsbDevice device = usb.GetDeviceList()[0];
        Console.WriteLine("usb: " + device.GetDeviceName() + " id " + device.GetDeviceId() + " vendor " + device.GetVendorId().ToString("x4")
            + " product " + device.GetProductId().ToString("x4") + " class " + device.GetDeviceClass() + " " + device);
        Console.WriteLine("permission: " + usb.HasPermission(device));

        UsbDevice granted = null;
        // The callback hands over the granted device; it only fires once the simulated dialog
        // below is answered.
        usb.RequestPermission(device, d => granted = d);
        Sim.Phone.AnswerUsbPermission(true); // the user taps OK in the system's dialog
        Wait(() => granted != null);
        Console.WriteLine("granted: " + granted.GetDeviceName() + " permission " + usb.HasPermission(granted));

        UsbDeviceConnection connection = usb.OpenDevice(granted);
        UsbInterface intf = granted.GetInterfaces()[0];
        Console.WriteLine("claimed: " + connection.ClaimInterface(intf, true));

        byte[] command = { 0x01, 0x02, 0x03 };
        // BulkTransfer returns the byte count sent; Received[0] is what the simulated device got
        // from that first transfer.
        Console.WriteLine("bulk out: " + connection.BulkTransfer(intf.bulkOut, command, command.Length, 1000) + " bytes, device got " + BitConverter.ToString(bulkOut.Received[0]));
        // Each byte is multiplied by 16 and cast, so 01-02-03 comes back as 10-20-30.
        bulkIn.Send(Array.ConvertAll(bulkOut.Received[0], b => (byte)(b * 16))); // the device answers

        ByteBuffer buffer = ByteBuffer.Allocate(8);
        UsbRequest request = new UsbRequest();
        request.Initialize(connection, intf.bulkIn);
        request.Queue(buffer, 8);
        // RequestWait returns the request that completed, which is compared with the one queued to
        // show they match.
        UsbRequest done = connection.RequestWait();
        Console.WriteLine("request done: " + (done == request) + ", buffer " + BitConverter.ToString(buffer.Array()));

        // Request type 0x40 is, by the USB standard, a host-to-device vendor request to the
        // device.
        Console.WriteLine("control out: " + connection.ControlTransfer(0x40, 0x09, 0x0200, 0, new byte[] { 7 }, 1, 1000) + " bytes, device got request "
            + gadget.ControlRequests[0].Request + " value " + gadget.ControlRequests[0].Value.ToString("x4"));
        // Only two bytes are queued, so at most two of answer's four can be filled; the rest keep
        // their zero.
        bulkIn.Send(0x42, 0x43);
        byte[] answer = new byte[4];
        Console.WriteLine("bulk in: " + connection.BulkTransfer(intf.bulkIn, answer, answer.Length, 1000) + " bytes, buffer " + BitConverter.ToString(answer));
        Console.WriteLine("released: " + connection.ReleaseInterface(intf));
        connection.Close();
        Sim.Phone.Detach(gadget);
        Wait(() => detached);
    }

    static void Helpers()
    {
        Console.WriteLine("package: " + Activity.currentActivity.GetPackageName());
        UUID[] uuids = new UUID[2];
        // Fills uuids slot by slot from the strings; the empty text's slot is checked against null
        // below.
        UUID.FromString(uuids, new[] { Temperature, "" });
        Console.WriteLine("uuids: " + uuids[0].unityPtr.Call<string>("toString") + ", " + "empty text left alone: " + (uuids[1] == null));
        ByteBuffer buffer = ByteBuffer.Allocate(4);
        Console.WriteLine("byte buffer: " + buffer.Clear().Array().Length + " bytes");

        int ticks = 0;
        // The counter is changed on the loop's thread and read here, so it goes through
        // Interlocked.
        NativeThread worker = new NativeThread(() => Interlocked.Increment(ref ticks));
        worker.StartLoop();
        Wait(() => ticks > 100);
        worker.Abort();
        // The pause lets an iteration already under way finish before the count is taken; the
        // second pause then shows that the count no longer moves.
        Thread.Sleep(50);
        int stopped = ticks;
        Thread.Sleep(100);
        Console.WriteLine("loop thread: ran " + stopped + " times, then stopped: " + (ticks == stopped));
    }

    static void Wait(Func<bool> done)
    {
        // At most 500 polls 10 ms apart, about five seconds in all.
        for (int i = 0; i < 500 && !done(); i++)
            Thread.Sleep(10);
        // Checked once more after the loop, so a condition that becomes true during the last sleep
        // doesn't throw.
        if (!done())
            throw new TimeoutException();
    }
}
