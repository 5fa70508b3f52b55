// Stand-in for Android's USB host API (android.hardware.usb.*), over simulated USB devices.
using System;
using System.Collections.Generic;
using System.Threading;

namespace JavaSide
{
    /// <summary>
    /// Simulates Android's USB host classes over the devices that Phone holds. UsbManager lists
    /// attached devices and opens them, but only with the permission that Phone records. A
    /// UsbDeviceConnection moves bytes between the phone and a device's UsbEndpoint queues, all
    /// under the shared Phone.Usb lock. OUT transfers finish at once and are stored in the
    /// endpoint's Received list. IN transfers and requestWait wait until the device's Send queues
    /// data or the timeout passes, and requestWait also returns null once the device is detached or
    /// the connection is closed. A connection works only while it is open and its device is still
    /// attached.
    /// </summary>
    [JavaClass("android.hardware.usb.UsbManager")]
    public class UsbManager : JObject
    {
        internal UsbManager() { }

        public HashMap getDeviceList()
        {
            List<KeyValuePair<object, object>> devices = new List<KeyValuePair<object, object>>();
            foreach (UsbDevice d in Phone.UsbDevices())
                devices.Add(new KeyValuePair<object, object>(d.getDeviceName(), d));
            return new HashMap(devices);
        }

        public bool hasPermission(UsbDevice device) { return Phone.HasPermission(device); }

        /// <summary>The user answers later (Phone.AnswerUsbPermission); the answer is broadcast through the PendingIntent.</summary>
        public void requestPermission(UsbDevice device, PendingIntent pi) { Phone.AskPermission(device, pi); }

        public UsbDeviceConnection openDevice(UsbDevice device)
        {
            if (!Phone.IsAttached(device))
                return null;
            if (!Phone.HasPermission(device))
                throw new Exception("java.lang.SecurityException: User has not given permission to device " + device.getDeviceName());
            return new UsbDeviceConnection(device);
        }
    }

    /// <summary>
    /// A simulated USB device (attach it with Phone.Attach). The name is the device's path as on
    /// Android, e.g. "/dev/bus/usb/001/002"; the id is computed from it.
    /// </summary>
    [JavaClass("android.hardware.usb.UsbDevice")]
    public class UsbDevice : JObject
    {
        readonly string m_Name;
        readonly int m_VendorId, m_ProductId, m_Class, m_Subclass, m_Protocol;
        readonly UsbInterface[] m_Interfaces;
        /// <summary>Endpoint zero: Send queues the device's answers to control requests that read.</summary>
        public readonly UsbEndpoint Control = new UsbEndpoint(0x80, 0);
        /// <summary>Every control request the device received, with the data of those that write.</summary>
        public readonly List<Setup> ControlRequests = new List<Setup>();

        public UsbDevice(string name, int vendorId, int productId, int deviceClass, int deviceSubclass, int deviceProtocol, params UsbInterface[] interfaces)
        {
            m_Name = name;
            m_VendorId = vendorId;
            m_ProductId = productId;
            m_Class = deviceClass;
            m_Subclass = deviceSubclass;
            m_Protocol = deviceProtocol;
            m_Interfaces = interfaces;
        }

        public string getDeviceName() { return m_Name; }

        public int getDeviceId()
        {
            string[] path = m_Name.Split('/');
            return int.Parse(path[path.Length - 2]) * 1000 + int.Parse(path[path.Length - 1]);
        }

        public int getVendorId() { return m_VendorId; }
        public int getProductId() { return m_ProductId; }
        public int getDeviceClass() { return m_Class; }
        public int getDeviceSubclass() { return m_Subclass; }
        public int getDeviceProtocol() { return m_Protocol; }
        public int getInterfaceCount() { return m_Interfaces.Length; }
        public UsbInterface getInterface(int index) { return m_Interfaces[index]; }

        internal bool Has(UsbInterface intf) { return Array.IndexOf(m_Interfaces, intf) >= 0; }
        internal bool Has(UsbEndpoint endpoint) { return Array.Exists(m_Interfaces, i => Array.IndexOf(i.endpoints, endpoint) >= 0); }

        public sealed class Setup
        {
            public int RequestType, Request, Value, Index;
            public byte[] Data;
        }
    }

    [JavaClass("android.hardware.usb.UsbInterface")]
    public class UsbInterface : JObject
    {
        readonly int m_Class, m_Subclass, m_Protocol;
        internal readonly UsbEndpoint[] endpoints;

        public UsbInterface(int interfaceClass, int interfaceSubclass, int interfaceProtocol, params UsbEndpoint[] endpoints)
        {
            m_Class = interfaceClass;
            m_Subclass = interfaceSubclass;
            m_Protocol = interfaceProtocol;
            this.endpoints = endpoints;
        }

        public int getInterfaceClass() { return m_Class; }
        public int getInterfaceSubclass() { return m_Subclass; }
        public int getInterfaceProtocol() { return m_Protocol; }
        public int getEndpointCount() { return endpoints.Length; }
        public UsbEndpoint getEndpoint(int index) { return endpoints[index]; }
    }

    /// <summary>
    /// An endpoint: its address holds the direction (0x80 = IN) and its attributes the type
    /// (0 control, 1 isochronous, 2 bulk, 3 interrupt). Send queues what the device sends on it;
    /// Received holds what the phone sent to it.
    /// </summary>
    [JavaClass("android.hardware.usb.UsbEndpoint")]
    public class UsbEndpoint : JObject
    {
        readonly int m_Address, m_Attributes;
        readonly Queue<byte[]> m_ToPhone = new Queue<byte[]>();
        public readonly List<byte[]> Received = new List<byte[]>();

        public UsbEndpoint(int address, int attributes)
        {
            m_Address = address;
            m_Attributes = attributes;
        }

        public int getAddress() { return m_Address; }
        public int getType() { return m_Attributes & 3; }
        public int getDirection() { return m_Address & 0x80; }

        public void Send(params byte[] data)
        {
            lock (Phone.Usb)
            {
                m_ToPhone.Enqueue(data);
                Monitor.PulseAll(Phone.Usb);
            }
        }

        /// <summary>What the device sent next, or null; the caller holds Phone.Usb.</summary>
        internal byte[] Poll() { return m_ToPhone.Count > 0 ? m_ToPhone.Dequeue() : null; }

        /// <summary>Waits for what the device sends; a timeout of 0 waits for ever, as on Android.</summary>
        internal byte[] Take(int timeout)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (Phone.Usb)
            {
                byte[] data;
                while ((data = Poll()) == null)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (timeout > 0 && left <= 0)
                        return null;
                    Monitor.Wait(Phone.Usb, timeout > 0 ? left : Timeout.Infinite);
                }
                return data;
            }
        }

        internal void Receive(byte[] data)
        {
            lock (Phone.Usb)
                Received.Add(data);
        }
    }

    [JavaClass("android.hardware.usb.UsbDeviceConnection")]
    public class UsbDeviceConnection : JObject
    {
        readonly UsbDevice m_Device;
        readonly List<UsbInterface> m_Claimed = new List<UsbInterface>();
        readonly List<UsbRequest> m_Queued = new List<UsbRequest>();
        readonly Queue<UsbRequest> m_Done = new Queue<UsbRequest>();
        bool m_Closed;

        internal UsbDeviceConnection(UsbDevice device) { m_Device = device; }

        internal bool IsOpen { get { return !m_Closed && Phone.IsAttached(m_Device); } }

        /// <summary>
        /// The force argument is ignored here, while Android's claimInterface with force set
        /// detaches a kernel driver bound to the interface. In this stub, claiming only records the
        /// interface, and it fails for an interface that the device does not have.
        /// </summary>
        public bool claimInterface(UsbInterface intf, bool force)
        {
            if (!IsOpen || !m_Device.Has(intf))
                return false;
            if (!m_Claimed.Contains(intf))
                m_Claimed.Add(intf);
            return true;
        }

        public bool releaseInterface(UsbInterface intf) { return IsOpen && m_Claimed.Remove(intf); }

        public void close()
        {
            lock (Phone.Usb)
            {
                m_Closed = true;
                Monitor.PulseAll(Phone.Usb);
            }
        }

        static byte[] Slice(byte[] buffer, int offset, int length)
        {
            byte[] data = new byte[length];
            if (length > 0)
                Array.Copy(buffer, offset, data, 0, length);
            return data;
        }

        public int bulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            return bulkTransfer(endpoint, buffer, 0, length, timeout);
        }

        public int bulkTransfer(UsbEndpoint endpoint, byte[] buffer, int offset, int length, int timeout)
        {
            if (!IsOpen || !m_Device.Has(endpoint))
                return -1;
            if (endpoint.getDirection() == 0)
            {
                endpoint.Receive(Slice(buffer, offset, length));
                return length;
            }
            byte[] data = endpoint.Take(timeout);
            if (data == null)
                return -1;
            int n = Math.Min(length, data.Length);
            Array.Copy(data, 0, buffer, offset, n);
            return n;
        }

        public int controlTransfer(int requestType, int request, int value, int index, byte[] buffer, int length, int timeout)
        {
            return controlTransfer(requestType, request, value, index, buffer, 0, length, timeout);
        }

        public int controlTransfer(int requestType, int request, int value, int index, byte[] buffer, int offset, int length, int timeout)
        {
            if (!IsOpen)
                return -1;
            bool read = (requestType & 0x80) != 0;
            lock (Phone.Usb)
                m_Device.ControlRequests.Add(new UsbDevice.Setup { RequestType = requestType, Request = request, Value = value, Index = index, Data = read ? null : Slice(buffer, offset, length) });
            if (!read)
                return length;
            byte[] data = m_Device.Control.Take(timeout);
            if (data == null)
                return -1;
            int n = Math.Min(length, data.Length);
            Array.Copy(data, 0, buffer, offset, n);
            return n;
        }

        internal bool Queue(UsbRequest request)
        {
            lock (Phone.Usb)
            {
                if (!IsOpen)
                    return false;
                if (request.endpoint.getDirection() == 0)
                {
                    request.endpoint.Received.Add(request.buffer.Get(request.length));
                    m_Done.Enqueue(request);
                }
                else
                    m_Queued.Add(request);
                Monitor.PulseAll(Phone.Usb);
                return true;
            }
        }

        /// <summary>Waits until a queued request completes and returns it; null when none is queued.</summary>
        public UsbRequest requestWait()
        {
            lock (Phone.Usb)
            {
                while (true)
                {
                    foreach (UsbRequest r in m_Queued)
                    {
                        byte[] data = r.endpoint.Poll();
                        if (data != null)
                        {
                            r.buffer.Put(data, r.length);
                            m_Queued.Remove(r);
                            m_Done.Enqueue(r);
                            break;
                        }
                    }
                    if (m_Done.Count > 0)
                        return m_Done.Dequeue();
                    if (!IsOpen || m_Queued.Count == 0)
                        return null;
                    Monitor.Wait(Phone.Usb);
                }
            }
        }
    }

    [JavaClass("android.hardware.usb.UsbRequest")]
    public class UsbRequest : JObject
    {
        UsbDeviceConnection m_Connection;
        internal UsbEndpoint endpoint;
        internal ByteBuffer buffer;
        internal int length;

        public bool initialize(UsbDeviceConnection connection, UsbEndpoint endpoint)
        {
            if (!connection.IsOpen)
                return false;
            m_Connection = connection;
            this.endpoint = endpoint;
            return true;
        }

        public bool queue(ByteBuffer buffer, int length)
        {
            if (m_Connection == null)
                return false;
            this.buffer = buffer;
            this.length = length;
            return m_Connection.Queue(this);
        }
    }
}
