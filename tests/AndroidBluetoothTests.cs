/*
 * Xunit tests that drive the Android Bluetooth wrappers against the simulated phone in JavaSide,
 * aliased as Sim. Each test first builds its peripherals on Sim.Phone, then uses the adapter and
 * gatt wrappers as a game would. Scan reports and gatt callbacks are turned into strings and
 * queued, so a test can poll or wait for them and compare them as text. The Connect helper adds a
 * peripheral, connects to it and checks the connect-then-discover event pair that every gatt test
 * starts from.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Bluetooth;
using Java.Util;
using Xunit;
using Sim = JavaSide;

[Collection("Android phone")]
public class AndroidBluetoothTests
{
    const string Service = "0000ffe0-0000-1000-8000-00805f9b34fb";
    const string Level = "0000ffe1-0000-1000-8000-00805f9b34fb";
    const string Config = "00002902-0000-1000-8000-00805f9b34fb";

    /// <summary>
    /// Xunit builds a new instance for each test, so every test starts from a freshly reset phone.
    /// </summary>
    public AndroidBluetoothTests() { Sim.Phone.Reset(); }

    class Seen : BluetoothAdapter.ILeScanCallback
    {
        /// <summary>
        /// Reports are read by polling from the test thread while they arrive during the scan, so
        /// they go into a concurrent queue; each entry is the address and the rssi joined by a
        /// space.
        /// </summary>
        public readonly ConcurrentQueue<string> results = new ConcurrentQueue<string>();
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord) { results.Enqueue(device.GetAddress() + " " + rssi); }
    }

    class GattEvents : IBluetoothGattCallback
    {
        readonly BlockingCollection<string> m_Events = new BlockingCollection<string>();
        /// <summary>
        /// Waits up to 5 seconds for the next callback and fails the test on a timeout, so events
        /// are checked in the order the callbacks ran.
        /// </summary>
        public string Next() { string e; Assert.True(m_Events.TryTake(out e, 5000)); return e; }
        public void OnConnectionStateChange(BluetoothGatt gatt, int status, int newState)
        {
            // As a game does: once connected, services are discovered on the gatt handed in.
            bool discovering = newState == BluetoothProfile.STATE_CONNECTED && gatt != null && gatt.DiscoverServices();
            // For example, a successful connect gives "state 0 2 discovering": status 0, new state
            // 2 (connected), and discovery started; a disconnect gives "state 0 0" with no suffix.
            m_Events.Add("state " + status + " " + newState + (discovering ? " discovering" : ""));
        }
        public void OnServicesDiscovered(BluetoothGatt gatt, int status) { m_Events.Add("discovered " + status); }
        /// <summary>
        /// Only the first byte of the value is recorded, so a characteristic with an empty value
        /// would throw here.
        /// </summary>
        public void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic c, int status) { m_Events.Add("read " + c.GetValue()[0]); }
        public void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic c) { m_Events.Add("changed " + c.GetValue()[0]); }
    }

    [Fact]
    public void Adapter_reads_and_switches_the_radio_and_finds_devices()
    {
        Sim.Phone.BluetoothName = "Pixel";
        // Bond state 12 marks the device as bonded; with advertising off it still appears as
        // bonded and by address, though a scan would not report it.
        Sim.Phone.Add(new Sim.Peripheral("AA:BB:CC:DD:EE:01", "Band") { BondState = 12, Advertising = false });
        Sim.Phone.Add(new Sim.Peripheral("AA:BB:CC:DD:EE:02", "Pad"));
        BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAdapter();

        Assert.Equal("Pixel " + Sim.Phone.BluetoothAddress, adapter.GetName() + " " + adapter.GetAddress());
        Assert.True(adapter.Disable());
        Assert.False(adapter.IsEnabled());
        Assert.True(adapter.Enable());
        Assert.True(adapter.IsEnabled());
        // Only the bonded peripheral is listed, even though both were added.
        Assert.Equal(new[] { "Band AA:BB:CC:DD:EE:01" }, adapter.GetBondedDevices().Select(d => d.GetName() + " " + d.GetAddress()));
        Assert.Equal("Pad", adapter.GetRemoteDevice("AA:BB:CC:DD:EE:02").GetName());
        for (int i = 0; i < 600; i++) // each call frees its JNI local references
            adapter.GetRemoteDevice("AA:BB:CC:DD:EE:02");
    }

    [Fact]
    public void Scan_reports_each_advertising_device_until_stopped()
    {
        Sim.Phone.Add(new Sim.Peripheral("AA:BB:CC:DD:EE:01", "Band") { Rssi = -40 });
        Sim.Phone.Add(new Sim.Peripheral("AA:BB:CC:DD:EE:02", "Silent") { Advertising = false });
        BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAdapter();
        Seen seen = new Seen();
        BluetoothAdapter.LeScanCallback callback = new BluetoothAdapter.LeScanCallback(seen);

        Assert.True(adapter.StartLeScan(callback));
        // The test waits for two reports of the one advertising device, so a scan keeps reporting
        // the same device while it runs.
        AndroidPhone.Until(() => seen.results.Count >= 2);
        adapter.StopLeScan(callback);
        int count = seen.results.Count;
        // Any report still arriving after StopLeScan would raise the count during this pause and
        // fail the next check.
        Thread.Sleep(150);

        Assert.Equal(count, seen.results.Count);
        // The non-advertising peripheral never appears; every report has the first device's
        // address and the rssi it was given.
        Assert.All(seen.results, r => Assert.Equal("AA:BB:CC:DD:EE:01 -40", r));
    }

    static BluetoothGatt Connect(Sim.Peripheral peripheral, GattEvents events)
    {
        Sim.Phone.Add(peripheral);
        // Passes no context and false for autoConnect; the events arrive through the wrapper
        // around GattEvents.
        BluetoothGatt gatt = BluetoothAdapter.GetDefaultAdapter().GetRemoteDevice(peripheral.Address).ConnectGatt(null, false, new BluetoothGattCallback(events));
        // The callback started discovery itself, so the discovered event must follow without the
        // test asking for it.
        Assert.Equal("state 0 2 discovering", events.Next());
        Assert.Equal("discovered 0", events.Next());
        return gatt;
    }

    [Fact]
    public void Gatt_client_reads_writes_and_receives_notifications()
    {
        Sim.Peripheral thermometer = new Sim.Peripheral("AA:BB:CC:DD:EE:03", "Thermo");
        Sim.Peripheral.Characteristic level = thermometer.AddService(Service).AddCharacteristic(Level, 21);
        Sim.Peripheral.Descriptor config = level.AddDescriptor(Config, 0, 0);
        GattEvents events = new GattEvents();
        BluetoothGatt gatt = Connect(thermometer, events);

        BluetoothGattCharacteristic c = gatt.GetService(UUID.FromString(Service)).GetCharacteristic(UUID.FromString(Level));
        Assert.True(gatt.ReadCharacteristic(c));
        // 21 is the value the characteristic was created with.
        Assert.Equal("read 21", events.Next());
        c.SetValue(new byte[] { 30 });
        Assert.True(gatt.WriteCharacteristic(c));
        BluetoothGattDescriptor d = c.GetDescriptor(UUID.FromString(Config));
        Assert.True(gatt.ReadDescriptor(d));
        // The peripheral's value and the descriptor read are checked only after the phone goes
        // idle; no event is checked for the descriptor read, as GattEvents has no handler for it.
        Sim.Phone.Idle();
        Assert.Equal(new byte[] { 30 }, level.Value);
        // The descriptor holds the two bytes it was created with.
        Assert.Equal(new byte[] { 0, 0 }, d.GetValue());

        // Both steps are done here: notification is turned on locally, and the enable value is
        // written to the configuration descriptor, which the peripheral then holds as 1, 0.
        Assert.True(gatt.SetCharacteristicNotification(c, true));
        d.SetValue(BluetoothGattDescriptor.ENABLE_NOTIFICATION_VALUE);
        Assert.True(gatt.WriteDescriptor(d));
        level.Notify(27);
        Assert.Equal("changed 27", events.Next());
        Assert.Equal(new byte[] { 1, 0 }, config.Value);

        gatt.Disconnect();
        Assert.Equal("state 0 0", events.Next());
        gatt.Close();
    }

    [Fact]
    public void Malformed_address_and_unknown_uuids_give_null()
    {
        BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAdapter();
        // getRemoteDevice itself would throw for these: null means it was never called.
        Assert.Null(adapter.GetRemoteDevice("aa:bb:cc:dd:ee:01"));
        Assert.Null(adapter.GetRemoteDevice("AA:BB:CC:DD:EE"));
        Assert.Null(adapter.GetRemoteDevice(null));

        Sim.Peripheral thermometer = new Sim.Peripheral("AA:BB:CC:DD:EE:04", "Thermo");
        thermometer.AddService(Service).AddCharacteristic(Level, 1);
        BluetoothGatt gatt = Connect(thermometer, new GattEvents());
        // A characteristic's UUID used as a service UUID, and a service's UUID used as a
        // characteristic UUID, each find nothing.
        Assert.Null(gatt.GetService(UUID.FromString(Level)));
        Assert.Null(gatt.GetService(UUID.FromString(Service)).GetCharacteristic(UUID.FromString(Service)));
        gatt.Close();
    }

    [Fact]
    public void GetBondedDevices_appends_to_the_given_list()
    {
        Sim.Phone.Add(new Sim.Peripheral("AA:BB:CC:DD:EE:05", "Band") { BondState = 12 });
        BluetoothAdapter adapter = BluetoothAdapter.GetDefaultAdapter();
        List<BluetoothDevice> list = adapter.GetBondedDevices();

        // The list passed in is returned, not a copy, and the bonded device is appended to what it
        // already holds.
        Assert.Same(list, adapter.GetBondedDevices(list));
        Assert.Equal(new[] { "Band", "Band" }, list.Select(d => d.GetName()));
        adapter.Disable();
        // A disabled adapter adds no devices, yet leaves the list's two entries in place.
        Assert.Equal(2, adapter.GetBondedDevices(list).Count);
    }
}
