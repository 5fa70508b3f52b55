// Stand-in for the headset's debug client, com.galvorio.dfx.AidlClient: it passes the debug service's scene queries to the registered com.galvorio.dfx.RegisterCallback.
using System.Threading.Tasks;

namespace JavaSide
{
    [JavaClass("com.galvorio.dfx.AidlClient")]
    public class AidlClient : JObject
    {
        /// <summary>The client that is connected to the debug service.</summary>
        static volatile AidlClient s_Connected;

        volatile Proxy m_Callback;

        public void initConnection(Activity activity) { s_Connected = this; }

        public void unInit(Activity activity)
        {
            if (s_Connected == this)
                s_Connected = null;
        }

        /// <summary>A null callback unregisters.</summary>
        public void registerJsonCallback(Proxy callback) { m_Callback = callback; }

        /// <summary>
        /// The debug service sends a request ("getAllGameObjects", "getHandlerHit NAME") from its
        /// own thread and gets the callback's reply; without a connected client with a registered
        /// callback nobody answers (null). The host keeps running frames until the task ends.
        /// </summary>
        public static Task<string> Request(string key)
        {
            return Task.Factory.StartNew(() =>
            {
                AidlClient client = s_Connected;
                Proxy callback = client == null ? null : client.m_Callback;
                return callback == null ? null : (string)callback.invoke("getJson", key);
            }, TaskCreationOptions.LongRunning);
        }
    }
}
