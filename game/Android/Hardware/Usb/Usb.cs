/*
 * Wraps Android's USB host classes for Unity code by forwarding calls to the Java objects held by
 * the Os.AndroidPtr base. UsbManager.main is the entry point. It lists attached devices as
 * UsbDevice wrappers, asks for permission through a broadcast it receives itself, and opens a
 * UsbDeviceConnection. Each UsbInterface sorts its endpoints into bulk, control and interrupt
 * slots when it is built, and those endpoint objects are what the connection's transfer methods
 * take. Transfers go through raw JNI so that bytes the Java side fills in are copied back into the
 * caller's array.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace Android
{
	namespace Hardware
	{
		namespace Usb
		{
			/// <summary>
			/// Used for permission results and for attach or detach events; the argument is a fresh
			/// wrapper built from the intent's device extra.
			/// </summary>
			public delegate void UsbDeviceDelegate( UsbDevice device);

			/// <summary>
			/// Each getter makes a new Java call, so its value reflects the Java object at call
			/// time; only the interface list is cached.
			/// </summary>
			public class UsbDevice : Os.AndroidPtr
			{
				/// <summary>
				/// Filled on the first GetInterfaces call and never rebuilt, so later calls return
				/// the same list instance.
				/// </summary>
				protected List<UsbInterface> m_Interfaces = null;

				public UsbDevice(AndroidJavaObject javaObj) : base(javaObj) {}

				public int GetDeviceClass() { return m_SealedPtr.Call<int>("getDeviceClass"); }
				public string GetDeviceName() { return m_SealedPtr.Call<string>("getDeviceName"); }
				public int GetDeviceId() { return m_SealedPtr.Call<int>("getDeviceId"); }
				public int GetDeviceProtocol() { return m_SealedPtr.Call<int>("getDeviceProtocol"); }
				public int GetDeviceSubclass() { return m_SealedPtr.Call<int>("getDeviceSubclass"); }
				public int GetVendorId() { return m_SealedPtr.Call<int>("getVendorId"); }
				public int GetProductId() { return m_SealedPtr.Call<int>("getProductId"); }
				public int GetInterfaceCount() { return m_SealedPtr.Call<int>("getInterfaceCount"); }
				/// <summary>
				/// Builds a new UsbInterface on every call, which reruns its endpoint scan;
				/// GetInterfaces avoids this by caching.
				/// </summary>
				public UsbInterface GetInterface(int index) { return new UsbInterface(m_SealedPtr.Call<AndroidJavaObject>("getInterface", index)); }
				/// <summary>
				/// For a device with two interfaces the list holds wrappers for index 0 and 1 in
				/// that order. With zero interfaces it is an empty list, which is cached too, since
				/// the field is then no longer null.
				/// </summary>
				public List<UsbInterface> GetInterfaces()
				{
					if (null == m_Interfaces) {
						int i = 0;
						int interfaces = m_SealedPtr.Call<int>("getInterfaceCount");
						m_Interfaces = new List<UsbInterface>(interfaces);
						while (i < interfaces) 
						{
							m_Interfaces.Add(new UsbInterface(m_SealedPtr.Call<AndroidJavaObject>("getInterface", i)));
							++i;
						}
					}
					return m_Interfaces;
				}

				public override string ToString ()
				{
					StringBuilder strbld = new StringBuilder("{UsbDevice:\n");
					// Going through GetInterfaces fills the cache if needed; the assignment stores
					// back the same list.
					m_Interfaces = GetInterfaces();
					int i = 0;
					int count = m_Interfaces.Count;
					while( i < count)
					{
						strbld.Append("\t" + m_Interfaces[i].ToString() + "\n" );
						++i;
					}
					strbld.Append("}");
					return strbld.ToString();
				}
			}




			/// <summary>
			/// Wraps the connection returned by UsbManager.OpenDevice; interface calls pass the
			/// Java object held inside the UsbInterface wrapper.
			/// </summary>
			public class UsbDeviceConnection : Os.AndroidPtr
			{ 
				public UsbDeviceConnection(AndroidJavaObject javaObj) : base(javaObj) {}


				/// <summary>
				/// The signature's [B puts the buffer second among the Java arguments, hence slot
				/// 1, with the endpoint's raw reference in slot 0. The default jvalue in slot 1 is
				/// the placeholder that Transfer fills. This overload also passes offset, so Java
				/// can start at buffer[offset].
				/// </summary>
				public int BulkTransfer(AndroidJavaObject endpoint, byte[] buffer, int offset, int length, int timeout) { return Transfer("bulkTransfer", "(Landroid/hardware/usb/UsbEndpoint;[BIII)I", buffer, 1, new jvalue { l = endpoint.GetRawObject() }, new jvalue(), new jvalue { i = offset }, new jvalue { i = length }, new jvalue { i = timeout }); }
				public int BulkTransfer(AndroidJavaObject endpoint, byte[] buffer, int length, int timeout) {  return Transfer("bulkTransfer", "(Landroid/hardware/usb/UsbEndpoint;[BII)I", buffer, 1, new jvalue { l = endpoint.GetRawObject() }, new jvalue(), new jvalue { i = length }, new jvalue { i = timeout }); }
				public bool ClaimInterface(UsbInterface intf, bool force) {  return m_SealedPtr.Call<bool>("claimInterface", intf.m_SealedPtr, force); }
				public void Close() {  m_SealedPtr.Call("close"); }
				/// <summary>
				/// Here the buffer is the fifth Java argument after requestType, request, value and
				/// index, so slot is 4. For a requestType with bit 128 set (device-to-host), the
				/// returned bytes reach buffer through Transfer's copy-back.
				/// </summary>
				public int ControlTransfer(int requestType, int request, int value, int index, byte[] buffer, int offset, int length, int timeout) {  return Transfer("controlTransfer", "(IIII[BIII)I", buffer, 4, new jvalue { i = requestType }, new jvalue { i = request }, new jvalue { i = value }, new jvalue { i = index }, new jvalue(), new jvalue { i = offset }, new jvalue { i = length }, new jvalue { i = timeout }); }
				public int ControlTransfer(int requestType, int request, int value, int index, byte[] buffer, int length, int timeout) {  return Transfer("controlTransfer", "(IIII[BII)I", buffer, 4, new jvalue { i = requestType }, new jvalue { i = request }, new jvalue { i = value }, new jvalue { i = index }, new jvalue(), new jvalue { i = length }, new jvalue { i = timeout }); }
				public int GetFileDescriptor() {  return m_SealedPtr.Call<int>("getFileDescriptor"); }
				public byte[] GetRawDescriptors() {  return m_SealedPtr.Call<byte[]>("getRawDescriptors"); }
				public string GetSerial() {  return m_SealedPtr.Call<string>("getSerial"); }
				public bool ReleaseInterface(UsbInterface intf) {  return m_SealedPtr.Call<bool>("releaseInterface", intf.m_SealedPtr); }
				/// <summary>
				/// Returns a new UsbRequest wrapper each time, so compare results with == or
				/// Equals, which ask Java, rather than by reference.
				/// </summary>
				public UsbRequest RequestWait() {  return new UsbRequest(m_SealedPtr.Call<AndroidJavaObject>("requestWait")); }

				/// <summary>
				/// Calls a transfer with a Java array made from buffer in args[slot], then copies that
				/// array back, so the bytes an IN transfer reads reach buffer. A null buffer goes to
				/// Java as null.
				/// </summary>
				int Transfer(string method, string signature, byte[] buffer, int slot, params jvalue[] args)
				{
					// The Java array is a copy, so Java's writes go to it and not to buffer until
					// the copy-back below.
					if (buffer != null)
						args[slot].l = AndroidJNI.ToByteArray(buffer);
					// The method ID is resolved on every call from the name and the JNI signature,
					// which must match the order of the values in args.
					int result = AndroidJNI.CallIntMethod(m_RawPtr, AndroidJNI.GetMethodID(m_SealedPtr.GetRawClass(), method, signature), args);
					if (buffer != null)
					{
						// Copies back the whole array, buffer.Length bytes, whatever the offset,
						// length or returned count. The local reference is deleted only after the
						// copy, so the array stays valid while it is read.
						System.Array.Copy(AndroidJNI.FromByteArray(args[slot].l), buffer, buffer.Length);
						AndroidJNI.DeleteLocalRef(args[slot].l);
					}
					return result;
				}
			}


			/// <summary>
			/// Class, subclass, protocol and endpoints are read once in the constructor, so the
			/// later getters make no Java calls.
			/// </summary>
			public class UsbInterface : Os.AndroidPtr
			{
				protected int m_Class;
				protected int m_Subclass;
				protected int m_Protocol;


				/// <summary>
				/// Endpoint slots set by AssignEndpoints. A slot stays null when the interface has
				/// no endpoint of that kind, so check it before passing it to BulkTransfer.
				/// </summary>
				public AndroidJavaObject bulkOut;
				public AndroidJavaObject  bulkIn;
				public AndroidJavaObject  control;
				public AndroidJavaObject  intIn;
				public AndroidJavaObject  intOut;

				/// <summary>
				/// Static so it works on any Java interface object; the three values come from
				/// separate Java calls and are written through the ref parameters.
				/// </summary>
				public static void GetInterfaceInfo( AndroidJavaObject rawPtr, ref int o_intfClass, ref int o_intfSubclass, ref int o_intfProtocol )
				{
					o_intfClass = rawPtr.Call<int>("getInterfaceClass");
					o_intfSubclass = rawPtr.Call<int>("getInterfaceSubclass");
					o_intfProtocol = rawPtr.Call<int>("getInterfaceProtocol");
				}
				/// <summary>
				/// Each endpoint overwrites its matching slot, so with two bulk IN endpoints the
				/// later index wins. Slots with no match keep whatever value was passed in.
				/// </summary>
				public static void AssignEndpoints ( AndroidJavaObject rawPtr, ref AndroidJavaObject o_bulkOut, ref AndroidJavaObject o_bulkIn, ref AndroidJavaObject o_control, ref AndroidJavaObject o_intIn, ref AndroidJavaObject o_intOut)
				{
					int type;
					int direction;
					int i = 0;
					int endpoints = rawPtr.Call<int>("getEndpointCount");
					while (i < endpoints) 
					{
						AndroidJavaObject ep = rawPtr.Call<AndroidJavaObject>("getEndpoint", i);
						type = ep.Call<int>("getType");
						direction = ep.Call<int>("getDirection");
						// Isochronous endpoints (type 1) match no case and are skipped.
						switch(type)
						{
						// Any bulk direction other than OUT lands in o_bulkIn, whereas the
						// interrupt case below needs an exact IN or OUT match.
						case Hardware.Usb.UsbConstants.USB_ENDPOINT_XFER_BULK: // 2
							if ( direction == Hardware.Usb.UsbConstants.USB_DIR_OUT){ // 0
								o_bulkOut = ep;
							} else { // direction == Hardware.Usb.UsbConstants.USB_DIR_IN: // 128
								o_bulkIn = ep;
							}
							break;
						case Hardware.Usb.UsbConstants.USB_ENDPOINT_XFER_CONTROL: // 0
							o_control = ep;
							break;
						case Hardware.Usb.UsbConstants.USB_ENDPOINT_XFER_INT: // 3
							if ( direction == Hardware.Usb.UsbConstants.USB_DIR_OUT ){ // 0
								o_intOut = ep;
							} else if( direction == Hardware.Usb.UsbConstants.USB_DIR_IN) { // 128
								o_intIn = ep;
							}
							break;
						}
						++i;
					}
				}


				/// <summary>
				/// Both reads run here, so building a wrapper costs several Java calls per
				/// endpoint.
				/// </summary>
				public UsbInterface(AndroidJavaObject javaObj) : base(javaObj)
				{
					GetInterfaceInfo( m_SealedPtr, ref m_Class, ref m_Subclass, ref m_Protocol);
					AssignEndpoints(m_SealedPtr, ref bulkOut, ref bulkIn, ref control, ref intIn, ref intOut);

				}


				public int GetInterfaceClass() { return m_Class; }
				public int GetInterfaceSubclass() { return m_Subclass; }
				public int GetInterfaceProtocol() { return m_Protocol; }

				public override string ToString ()
				{
					return "{UsbInterface InterfaceClass=\"" + m_Class+ "\" InterfaceSubclass=\"" + m_Subclass + "\" InterfaceProtocol=\"" + m_Protocol + "\"}";
				}
			}



			/// <summary>
			/// Acts as its own broadcast receiver: the constructor registers it for the permission,
			/// attach and detach actions, and OnReceive dispatches them.
			/// </summary>
			public class UsbManager : 	Os.AndroidPtr, Content.IBroadcastReceiver
			{
				public const string ACTION_USB_STATE = "android.hardware.usb.action.USB_STATE";
				public const string ACTION_USB_DEVICE_ATTACHED = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
				public const string ACTION_USB_DEVICE_DETACHED = "android.hardware.usb.action.USB_DEVICE_DETACHED";
				public const string ACTION_USB_ACCESSORY_ATTACHED = "android.hardware.usb.action.USB_ACCESSORY_ATTACHED";
				public const string ACTION_USB_ACCESSORY_DETACHED = "android.hardware.usb.action.USB_ACCESSORY_DETACHED";
				public const string USB_CONNECTED = "connected";
				public const string USB_CONFIGURED = "configured";
				public const string USB_FUNCTION_MASS_STORAGE = "mass_storage";
				public const string USB_FUNCTION_ADB = "adb";
				public const string USB_FUNCTION_RNDIS = "rndis";
				public const string USB_FUNCTION_MTP = "mtp";
				public const string USB_FUNCTION_PTP = "ptp";
				public const string USB_FUNCTION_AUDIO_SOURCE = "audio_source";
				public const string USB_FUNCTION_ACCESSORY = "accessory";

				public const string EXTRA_DEVICE = "device";
				public const string EXTRA_ACCESSORY = "accessory";
				public const string EXTRA_PERMISSION_GRANTED = "permission";

				/// <summary>
				/// Built when the class is first used, from the current activity's USB system
				/// service, so that activity must exist by then.
				/// </summary>
				public static UsbManager main = new UsbManager( App.Activity.currentActivity.m_SealedPtr.Call<AndroidJavaObject>("getSystemService", Content.Context.USB_SERVICE ) );

				// manager stuff
				protected const string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";
				/// <summary>
				/// Keyed by device name. A key stays in the map after its callbacks run, holding
				/// null.
				/// </summary>
				protected Dictionary<string, UsbDeviceDelegate> m_PermissionCallback;
				protected Content.BroadcastReceiver m_UsbPermissionActionReceiver;
				/// <summary>
				/// Broadcast PendingIntent for ACTION_USB_PERMISSION, shared by every
				/// RequestPermission call that takes a callback.
				/// </summary>
				protected AndroidJavaObject m_PermissionIntent;


				/// <summary>
				/// Raised from OnReceive on attach and detach broadcasts, each time with a new
				/// UsbDevice wrapper.
				/// </summary>
				public event UsbDeviceDelegate onUsbDeviceAttached = null;
				public event UsbDeviceDelegate onUsbDeviceDetached = null;

				public UsbManager (AndroidJavaObject javaObj) : base(javaObj)
				{

					m_UsbPermissionActionReceiver = new Content.BroadcastReceiver(this);
					m_PermissionCallback = new Dictionary<string, UsbDeviceDelegate>();

					// The filter's first action is the permission action, so the permission result
					// reaches OnReceive along with attach and detach.
					AndroidJavaObject usbFilter = new AndroidJavaObject("android.content.IntentFilter", UsbManager.ACTION_USB_PERMISSION);
					usbFilter.Call("addAction", UsbManager.ACTION_USB_DEVICE_ATTACHED);
					usbFilter.Call("addAction", UsbManager.ACTION_USB_DEVICE_DETACHED);
					App.Activity.currentActivity.RegisterReceiver(m_UsbPermissionActionReceiver, usbFilter);


					// Request code 0 and flags 0. The Intent carries only the action, so OnReceive
					// learns the device from the extra that UsbManager adds to the result.
					using(AndroidJavaClass unityPendingIntent = new AndroidJavaClass("android.app.PendingIntent"))
						m_PermissionIntent = unityPendingIntent.CallStatic<AndroidJavaObject>("getBroadcast", 
				                                                                      App.Activity.currentActivity.unityPtr,
				                                                                      0, 
				                                                                      new AndroidJavaObject("android.content.Intent", UsbManager.ACTION_USB_PERMISSION),
				                                                                      0 
				                                                                      );
				}

				/// <summary>
				/// Walks the values of the Java device map with its iterator, so the order follows
				/// the map. With no devices attached the list is empty, and each call builds new
				/// wrappers.
				/// </summary>
				public List<UsbDevice> GetDeviceList() {
					List<UsbDevice> retVal = new List<UsbDevice>();
					using(AndroidJavaObject devdict = m_SealedPtr.Call<AndroidJavaObject>("getDeviceList")){
						using(AndroidJavaObject iter = (devdict).Call<AndroidJavaObject>("values").Call<AndroidJavaObject>("iterator")){
							while(iter.Call<bool>("hasNext")){
								retVal.Add(new UsbDevice(iter.Call<AndroidJavaObject>("next")));
							}
						}
					}	
					return retVal;
				}

				public bool HasPermission(UsbDevice device) {  return m_SealedPtr.Call<bool>("hasPermission", device.m_SealedPtr); }

				/// <summary>
				/// Callbacks for the same device name are combined with +=, so two requests made
				/// before a reply both run on one grant. A null callback still sends the request,
				/// but nothing is registered.
				/// </summary>
				public void RequestPermission(UsbDevice device, UsbDeviceDelegate callback) {
					if( null != callback ){
						string key = device.GetDeviceName();
						if (m_PermissionCallback.ContainsKey(key)) {
							m_PermissionCallback[key] += callback;
						} else {
							m_PermissionCallback.Add(key,callback);
		    			}
					}
					RequestPermission(device, m_PermissionIntent);
				}

				/// <summary>
				/// Takes any PendingIntent; results sent to a different intent bypass the callback
				/// map.
				/// </summary>
				public void RequestPermission(UsbDevice device, AndroidJavaObject pi) {  m_SealedPtr.Call("requestPermission", device.m_SealedPtr, pi); }
				public UsbDeviceConnection OpenDevice(UsbDevice device) {  return new UsbDeviceConnection(m_SealedPtr.Call<AndroidJavaObject>("openDevice", device.m_SealedPtr)); }







				/// <summary>
				/// dev is declared in the first case and reused by the others, since C# scopes it
				/// to the whole switch block; each case builds the wrapper only where it is needed.
				/// </summary>
				public void OnReceive(AndroidJavaObject context, AndroidJavaObject intent)
				{
					string action = intent.Call<string>("getAction");
					switch(action){
					case UsbManager.ACTION_USB_PERMISSION:
						UsbDevice dev = new UsbDevice(intent.Call<AndroidJavaObject>("getParcelableExtra", UsbManager.EXTRA_DEVICE));
						bool permitted = intent.Call<bool>("getBooleanExtra", UsbManager.EXTRA_PERMISSION_GRANTED,false);
						// On a denial nothing runs and the registered callbacks stay, so a later
						// grant for that device still triggers them.
						if( permitted ){
							// Guards against an intent without a device extra, where the wrapper
							// holds a null pointer.
							if( Android.Os.AndroidPtr.NULL_PTR != dev.m_RawPtr ){
								string key = dev.GetDeviceName();
								if( m_PermissionCallback.ContainsKey(key) && null != m_PermissionCallback[key] ){
									m_PermissionCallback[key](dev);
									// Cleared after running so each request is answered once. The
									// next RequestPermission for this name then adds to a null
									// delegate, which yields just the new callback.
									m_PermissionCallback[key] = null;
								}
							}
						}
						return;
	
					case UsbManager.ACTION_USB_DEVICE_ATTACHED:
						// With no subscribers, no wrapper is created for the extra.
						if( null != onUsbDeviceAttached ){
							dev = new UsbDevice(intent.Call<AndroidJavaObject>("getParcelableExtra", UsbManager.EXTRA_DEVICE));
							onUsbDeviceAttached(dev);
						}
						return;
	
					case UsbManager.ACTION_USB_DEVICE_DETACHED:
						if( null != onUsbDeviceDetached ){
							dev = new UsbDevice(intent.Call<AndroidJavaObject>("getParcelableExtra", UsbManager.EXTRA_DEVICE));
							onUsbDeviceDetached(dev);
						}
						return;
					default:
						return;
					}
	

				}
			}

		



			/// <summary>
			/// Uses Java equality and hash code so that two wrappers around the same Java request,
			/// such as one returned from RequestWait, compare equal.
			/// </summary>
			public class UsbRequest : 	Os.AndroidPtr
			{




				public override bool Equals (object obj)
				{
					if (obj is UsbRequest) {
						return unityPtr.Call<bool> ("equals", (obj as UsbRequest).unityPtr);
					} else
						return false;
				}

				/// <summary>
				/// Null on either side is handled without Java: two nulls are equal, and one null
				/// is not.
				/// </summary>
				public static bool operator == (UsbRequest lhs, UsbRequest rhs)
				{
					if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
						return ReferenceEquals(lhs, rhs);
					return lhs.unityPtr.Call<bool> ("equals", rhs.unityPtr);
				}

				public static bool operator != (UsbRequest lhs, UsbRequest rhs)
				{
					return !(lhs == rhs);
				}

				public UsbRequest () : base (new AndroidJavaObject ("android.hardware.usb.UsbRequest")) {}


				public UsbRequest (AndroidJavaObject javaObj) : base (javaObj) {}

				public bool Cancel () { return m_SealedPtr.Call<bool> ("cancel"); }
				public void Close () { m_SealedPtr.Call ("close"); }

				public AndroidJavaObject GetClientData () { return m_SealedPtr.Call<AndroidJavaObject> ("getClientData"); }
				public AndroidJavaObject GetEndpoint () { return m_SealedPtr.Call<AndroidJavaObject> ("getEndpoint"); }
				public bool Initialize (UsbDeviceConnection connection, AndroidJavaObject endpoint) { return m_SealedPtr.Call<bool> ("initialize", connection.m_SealedPtr, endpoint); }
				public bool Queue (Java.Nio.ByteBuffer buffer, int length) { return m_SealedPtr.Call<bool> ("queue", buffer.m_SealedPtr, length); }
				public void SetClientData (AndroidJavaObject data) { m_SealedPtr.Call ("setClientData", data); }
				/// <summary>
				/// Java hashCode pairs with the Java equals used above, which keeps dictionary
				/// lookups consistent.
				/// </summary>
				public override int GetHashCode () { return m_SealedPtr.Call<int>("hashCode"); }
			}

			/// <summary>
			/// Values match Android's UsbConstants and the bit layouts of USB descriptors.
			/// </summary>
			public static class UsbConstants
			{
				/// <summary>
				/// Endpoint address masks. For address 129, 129 &amp; 128 = 128 means IN, and 129
				/// &amp; 15 = 1 gives endpoint number 1.
				/// </summary>
				public const int USB_ENDPOINT_DIR_MASK = 128;
				public const int USB_DIR_OUT = 0;
				public const int USB_DIR_IN = 128;
				public const int USB_ENDPOINT_NUMBER_MASK = 15;
				/// <summary>
				/// Masks an endpoint's attributes byte to its transfer type; 2 after masking means
				/// bulk.
				/// </summary>
				public const int USB_ENDPOINT_XFERTYPE_MASK = 3;
				public const int USB_ENDPOINT_XFER_CONTROL = 0;
				public const int USB_ENDPOINT_XFER_ISOC = 1;
				public const int USB_ENDPOINT_XFER_BULK = 2;
				public const int USB_ENDPOINT_XFER_INT = 3;
				/// <summary>
				/// Masks the request-type byte of a control transfer. For 192, 192 &amp; 96 = 64
				/// gives a vendor request, and bit 128 is also set, meaning device-to-host.
				/// </summary>
				public const int USB_TYPE_MASK = 96;
				public const int USB_TYPE_STANDARD = 0;
				public const int USB_TYPE_CLASS = 32;
				public const int USB_TYPE_VENDOR = 64;
				public const int USB_TYPE_RESERVED = 96;
				public const int USB_CLASS_PER_INTERFACE = 0;
				public const int USB_CLASS_AUDIO = 1;
				public const int USB_CLASS_COMM = 2;
				public const int USB_CLASS_HID = 3;
				public const int USB_CLASS_PHYSICA = 5;
				public const int USB_CLASS_STILL_IMAGE = 6;
				public const int USB_CLASS_PRINTER = 7;
				public const int USB_CLASS_MASS_STORAGE = 8;
				public const int USB_CLASS_HUB = 9;
				public const int USB_CLASS_CDC_DATA = 10;
				public const int USB_CLASS_CSCID = 11;
				public const int USB_CLASS_CONTENT_SEC = 13;
				public const int USB_CLASS_VIDEO = 14;
				public const int USB_CLASS_WIRELESS_CONTROLLER = 224;
				public const int USB_CLASS_MISC = 239;
				public const int USB_CLASS_APP_SPEC = 254;
				public const int USB_CLASS_VENDOR_SPEC = 255;
				public const int USB_INTERFACE_SUBCLASS_BOOT = 1;
				public const int USB_SUBCLASS_VENDOR_SPEC = 255;
			}
		}
	}
}
