/*
 * Exercises the Android USB host API against Sim.Phone. A device with one interface and bulk IN
 * and OUT endpoints is attached, listed, described, granted permission and opened. It is then used
 * for bulk, control and queued-request transfers, and finally detached. The other tests show how
 * permission callbacks on UsbManager.main chain across a denial and a grant, and which endpoint
 * each UsbInterface field keeps. xUnit runs the constructor's Sim.Phone.Reset once per test, and
 * the collection keeps these tests from running in parallel.
 */
using System;
using Android.Hardware.Usb;
using Java.Nio;
using UnityEngine;
using Xunit;
using Sim = JavaSide;

[Collection("Android phone")]
public class AndroidUsbTests
{
    public AndroidUsbTests() { Sim.Phone.Reset(); }

    [Fact]
    public void Usb_host_lists_asks_opens_and_transfers()
    {
        Sim.UsbEndpoint bulkIn = new Sim.UsbEndpoint(0x81, 2), bulkOut = new Sim.UsbEndpoint(0x02, 2);
        Sim.UsbDevice gadget = new Sim.UsbDevice("/dev/bus/usb/002/007", 0x1234, 0x5678, 255, 1, 2, new Sim.UsbInterface(10, 0, 3, bulkIn, bulkOut));
        UsbManager usb = UsbManager.main;
        string events = "";
        // The attach handler appends "+" and the device id, and the detach handler appends "-" and
        // the device name, so the final string records both events in order.
        UsbDeviceDelegate attached = d => events += "+" + d.GetDeviceId(), detached = d => events += "-" + d.GetDeviceName();
        usb.onUsbDeviceAttached += attached;
        usb.onUsbDeviceDetached += detached;
        try
        {
            Sim.Phone.Attach(gadget);
            UsbDevice device = usb.GetDeviceList()[0];
            Assert.Equal("0x1234:0x5678 255/1/2", "0x" + device.GetVendorId().ToString("x4") + ":0x" + device.GetProductId().ToString("x4") + " " + device.GetDeviceClass() + "/" + device.GetDeviceSubclass() + "/" + device.GetDeviceProtocol());
            Assert.Equal("{UsbDevice:\n\t{UsbInterface InterfaceClass=\"10\" InterfaceSubclass=\"0\" InterfaceProtocol=\"3\"}\n}", device.ToString());
            Assert.False(usb.HasPermission(device));

            UsbDevice granted = null;
            usb.RequestPermission(device, d => granted = d);
            Sim.Phone.AnswerUsbPermission(true);
            AndroidPhone.Until(() => granted != null);
            Assert.True(usb.HasPermission(granted));

            UsbDeviceConnection connection = usb.OpenDevice(granted);
            UsbInterface intf = granted.GetInterface(0);
            Assert.True(connection.ClaimInterface(intf, true));
            // Offset 1 and length 3 skip the leading 9, so the endpoint receives exactly {1, 2, 3}
            // and 3 is returned.
            Assert.Equal(3, connection.BulkTransfer(intf.bulkOut, new byte[] { 9, 1, 2, 3 }, 1, 3, 100));
            Assert.Equal(new byte[] { 1, 2, 3 }, bulkOut.Received[0]);
            Assert.Equal(2, connection.ControlTransfer(0x21, 0x22, 3, 0, new byte[] { 5, 6 }, 2, 100));
            Assert.Equal(new byte[] { 5, 6 }, gadget.ControlRequests[0].Data);
            byte[] read = new byte[3];
            bulkIn.Send(7, 8);
            // The two queued bytes land at offset 1, giving read = {0, 7, 8}. The control read
            // that follows passes no offset and writes its two bytes from index 0, turning read
            // into {1, 2, 8}.
            Assert.Equal(2, connection.BulkTransfer(intf.bulkIn, read, 1, 2, 100));
            gadget.Control.Send(1, 2);
            Assert.Equal(2, connection.ControlTransfer(0x80, 6, 0x100, 0, read, 2, 100));
            Assert.Equal(new byte[] { 1, 2, 8 }, read);

            bulkIn.Send(4, 5);
            ByteBuffer buffer = ByteBuffer.Allocate(4);
            UsbRequest request = new UsbRequest();
            Assert.True(request.Initialize(connection, intf.bulkIn));
            Assert.True(request.Queue(buffer, 4));
            UsbRequest done = connection.RequestWait();
            Assert.True(done == request && done.Equals(request) && done.GetHashCode() == request.GetHashCode());
            // Only two bytes were queued on bulkIn, so the last two slots of the 4-byte buffer
            // stay zero.
            Assert.Equal(new byte[] { 4, 5, 0, 0 }, buffer.Array());
            Assert.True(connection.ReleaseInterface(intf));
            connection.Close();

            Sim.Phone.Detach(gadget);
            Sim.Phone.Idle();
            Assert.Equal("+2007-/dev/bus/usb/002/007", events);
        }
        finally
        {
            // UsbManager.main outlives the test, so the handlers are removed even when an
            // assertion fails.
            usb.onUsbDeviceAttached -= attached;
            usb.onUsbDeviceDetached -= detached;
        }
    }

    [Fact]
    public void Permission_callbacks_chain_fire_once_on_a_grant_and_survive_a_denial()
    {
        Sim.Phone.Attach(new Sim.UsbDevice("/dev/bus/usb/001/002", 1, 2, 0, 0, 0));
        UsbManager usb = UsbManager.main;
        UsbDevice device = usb.GetDeviceList()[0];
        int first = 0, second = 0;

        usb.RequestPermission(device, d => first++);
        // The denial does not drop the first callback: the grant below fires it together with the
        // second one.
        Sim.Phone.AnswerUsbPermission(false);
        Sim.Phone.Idle();
        Assert.Equal(0, first);
        usb.RequestPermission(device, d => second++);
        Sim.Phone.AnswerUsbPermission(true);
        Sim.Phone.Idle();
        Assert.Equal((1, 1), (first, second));

        usb.RequestPermission(device, (UsbDeviceDelegate)null); // already granted: answered at once
        Sim.Phone.Idle();
        Assert.Equal((1, 1), (first, second));
    }

    [Fact]
    public void Endpoints_sort_by_type_and_direction_and_the_last_one_wins()
    {
        // Type 2 is bulk, 3 interrupt and 0 control, and bit 0x80 marks an IN endpoint. Of the two
        // bulk IN endpoints the later one, 0x82, is kept, and the type 1 endpoint fills none of
        // the five fields.
        Sim.UsbInterface raw = new Sim.UsbInterface(255, 0, 0,
            new Sim.UsbEndpoint(0x81, 2), new Sim.UsbEndpoint(0x01, 2), new Sim.UsbEndpoint(0x82, 2), new Sim.UsbEndpoint(0x00, 0),
            new Sim.UsbEndpoint(0x83, 3), new Sim.UsbEndpoint(0x04, 3), new Sim.UsbEndpoint(0x85, 1));
        Sim.Phone.Attach(new Sim.UsbDevice("/dev/bus/usb/001/003", 1, 2, 0, 0, 0, raw));
        UsbInterface intf = UsbManager.main.GetDeviceList()[0].GetInterfaces()[0];

        Func<AndroidJavaObject, int> address = ep => ep.Call<int>("getAddress");
        Assert.Equal(new[] { 0x82, 0x01, 0x00, 0x83, 0x04 }, new[] { address(intf.bulkIn), address(intf.bulkOut), address(intf.control), address(intf.intIn), address(intf.intOut) });
    }
}
