// Stand-in for Java's and Android's basic classes: java.util.UUID, java.nio.ByteBuffer, the java.util collections, android.util.Log, android.os.Looper/HandlerThread/Handler and the plug-in's SafeLoopHandler.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace JavaSide
{
    [JavaClass("java.util.UUID")]
    public sealed class UUID : JObject
    {
        readonly long m_Msb, m_Lsb;

        UUID(long msb, long lsb) { m_Msb = msb; m_Lsb = lsb; }

        public static UUID fromString(string name)
        {
            string[] c = name.Split('-');
            if (c.Length != 5)
                throw new Exception("java.lang.IllegalArgumentException: Invalid UUID string: " + name);
            long[] v = Array.ConvertAll(c, s => Convert.ToInt64(s, 16));
            return new UUID((v[0] & 0xffffffffL) << 32 | (v[1] & 0xffff) << 16 | (v[2] & 0xffff), (v[3] & 0xffff) << 48 | (v[4] & 0xffffffffffffL));
        }

        public override bool Equals(object o)
        {
            UUID u = o as UUID;
            return u != null && u.m_Msb == m_Msb && u.m_Lsb == m_Lsb;
        }

        public override int GetHashCode() { long h = m_Msb ^ m_Lsb; return (int)(h >> 32) ^ (int)h; }

        public override string ToString()
        {
            return ((m_Msb >> 32) & 0xffffffffL).ToString("x8") + "-" + ((m_Msb >> 16) & 0xffff).ToString("x4") + "-" + (m_Msb & 0xffff).ToString("x4")
                + "-" + ((m_Lsb >> 48) & 0xffff).ToString("x4") + "-" + (m_Lsb & 0xffffffffffffL).ToString("x12");
        }

        public string toString() { return ToString(); }
    }

    [JavaClass("java.nio.ByteBuffer")]
    public class ByteBuffer : JObject
    {
        readonly byte[] m_Array;
        int m_Position;

        ByteBuffer(int capacity) { m_Array = new byte[capacity]; }

        public static ByteBuffer allocate(int capacity) { return new ByteBuffer(capacity); }
        /// <summary>On Android a direct buffer has a backing array too.</summary>
        public static ByteBuffer allocateDirect(int capacity) { return new ByteBuffer(capacity); }
        public byte[] array() { return m_Array; }
        public ByteBuffer clear() { m_Position = 0; return this; }

        /// <summary>Writes at the position, at most length bytes and as many as fit.</summary>
        internal void Put(byte[] data, int length)
        {
            int n = Math.Min(Math.Min(data.Length, length), m_Array.Length - m_Position);
            Array.Copy(data, 0, m_Array, m_Position, n);
            m_Position += n;
        }

        internal byte[] Get(int length)
        {
            byte[] data = new byte[Math.Min(length, m_Array.Length - m_Position)];
            Array.Copy(m_Array, m_Position, data, 0, data.Length);
            m_Position += data.Length;
            return data;
        }
    }

    [JavaClass("java.util.ArrayList")]
    public class ArrayList : JObject
    {
        readonly List<object> m_Items;

        internal ArrayList(IEnumerable<object> items) { m_Items = new List<object>(items); }

        public int size() { return m_Items.Count; }
        public Iterator iterator() { return new Iterator(m_Items); }
    }

    [JavaClass("java.util.HashSet")]
    public class HashSet : ArrayList
    {
        /// <summary>
        /// Unlike java.util.HashSet, duplicates are kept here and iteration follows the order
        /// given.
        /// </summary>
        internal HashSet(IEnumerable<object> items) : base(items) { }
    }

    [JavaClass("java.util.HashMap")]
    public class HashMap : JObject
    {
        readonly Dictionary<object, object> m_Map = new Dictionary<object, object>();

        internal HashMap(IEnumerable<KeyValuePair<object, object>> entries)
        {
            foreach (KeyValuePair<object, object> e in entries)
                m_Map[e.Key] = e.Value;
        }

        /// <summary>
        /// A copy here; Java's values() is a live view of the map.
        /// </summary>
        public ArrayList values() { return new ArrayList(m_Map.Values); }
    }

    [JavaClass("java.util.Iterator")]
    public class Iterator : JObject
    {
        readonly List<object> m_Items;
        int m_Next;

        internal Iterator(List<object> items) { m_Items = items; }

        public bool hasNext() { return m_Next < m_Items.Count; }
        /// <summary>
        /// Past the end this throws ArgumentOutOfRangeException, where Java's Iterator throws
        /// NoSuchElementException.
        /// </summary>
        public object next() { return m_Items[m_Next++]; }
    }

    /// <summary>Prints as logcat shows it ("I/tag: msg") and returns the bytes written.</summary>
    [JavaClass("android.util.Log")]
    public static class Log
    {
        public static int d(string tag, string msg) { return Print('D', tag, msg); }
        public static int i(string tag, string msg) { return Print('I', tag, msg); }
        public static int w(string tag, string msg) { return Print('W', tag, msg); }
        public static int e(string tag, string msg) { return Print('E', tag, msg); }

        static int Print(char priority, string tag, string msg)
        {
            Console.WriteLine(priority + "/" + tag + ": " + msg);
            return 3 + Encoding.UTF8.GetByteCount(tag + msg);
        }
    }

    /// <summary>A thread's message queue: runs what is posted to it, in order, on its own thread.</summary>
    [JavaClass("android.os.Looper")]
    public class Looper : JObject
    {
        readonly Queue<Action> m_Queue = new Queue<Action>();
        bool m_Quitting;

        internal static Looper Start(string name)
        {
            Looper looper = new Looper();
            new Thread(looper.Loop) { Name = name, IsBackground = true }.Start();
            return looper;
        }

        internal bool Post(Action action)
        {
            lock (m_Queue)
            {
                if (m_Quitting)
                    return false;
                m_Queue.Enqueue(action);
                Monitor.Pulse(m_Queue);
                return true;
            }
        }

        /// <summary>Runs what is queued, then stops; later posts are refused.</summary>
        internal void QuitSafely()
        {
            lock (m_Queue)
            {
                m_Quitting = true;
                Monitor.Pulse(m_Queue);
            }
        }

        /// <summary>Returns once everything posted before has run.</summary>
        internal void Sync()
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            if (Post(done.Set))
                done.Wait();
        }

        void Loop()
        {
            while (true)
            {
                Action action;
                lock (m_Queue)
                {
                    while (m_Queue.Count == 0 && !m_Quitting)
                        Monitor.Wait(m_Queue);
                    if (m_Queue.Count == 0)
                        return;
                    action = m_Queue.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The loop logs and goes on here; on Android an uncaught exception on a looper
                    // thread ends the process after this log line.
                    Log.e("AndroidRuntime", "FATAL EXCEPTION: " + Thread.CurrentThread.Name + "\n" + e);
                }
            }
        }
    }

    [JavaClass("android.os.HandlerThread")]
    public class HandlerThread : JObject
    {
        readonly string m_Name;
        Looper m_Looper;

        public HandlerThread(string name) { m_Name = name; }

        public void start() { m_Looper = Looper.Start(m_Name); }
        public Looper getLooper() { return m_Looper; }
        /// <summary>
        /// Before start() this throws NullReferenceException; Android's quitSafely returns false
        /// when there is no looper.
        /// </summary>
        public bool quitSafely() { m_Looper.QuitSafely(); return true; }
    }

    [JavaClass("android.os.Handler")]
    public class Handler : JObject
    {
        protected readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public virtual bool post(Runnable r) { return looper.Post(r.run); }
    }

    /// <summary>The plug-in's handler that runs its runnable again and again until stop().</summary>
    [JavaClass("android.unity.SafeLoopHandler")]
    public class SafeLoopHandler : Handler
    {
        volatile bool m_Stopped;

        public SafeLoopHandler(Looper looper) : base(looper) { }

        public override bool post(Runnable r)
        {
            return looper.Post(() => Loop(r));
        }

        void Loop(Runnable r)
        {
            if (m_Stopped)
                return;
            r.run();
            if (!m_Stopped)
                looper.Post(() => Loop(r));
        }

        public void stop() { m_Stopped = true; }
    }
}
