/*
 * Holds Android Java objects behind both a Unity AndroidJavaObject and its raw JNI pointer, with
 * helpers that dispose a reference and clear the variable holding it. NativeThread runs a Java
 * runnable on a new android.os.HandlerThread: each start method creates the thread, takes its
 * looper, builds a handler on it and posts the runnable, and Abort stops and releases them.
 * Starting again while running aborts the previous thread first.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Android.Os
{
    public class AndroidPtr : IDisposable
    {
        public IntPtr m_RawPtr;
        public AndroidJavaObject m_SealedPtr;


        public static readonly IntPtr NULL_PTR = IntPtr.Zero;
        public static readonly jvalue[] s_EmptyArgs = new jvalue[0];
        public static jvalue[] s_Args1 = new jvalue[1];


        internal static ConstructorInfo s_ImplAndroidJavaObject;

        /// <summary>
        /// Both Free overloads dispose through the reference and then clear it, so the caller's
        /// field no longer points at the disposed object; a null argument throws.
        /// </summary>
        public static void Free(ref IDisposable ptr)
        {
            ptr.Dispose();
            ptr = null;
        }
        public static void Free<T>(ref T ptr) where T: IDisposable
        {
            ptr.Dispose();
            ptr = default(T);
        }
        /// <summary>
        /// Builds an AndroidJavaObject around an existing JNI pointer by invoking its IntPtr
        /// constructor through reflection; the ConstructorInfo is found once and cached in
        /// s_ImplAndroidJavaObject.
        /// </summary>
        public static AndroidJavaObject CreateAndroidJavaObject(IntPtr i_ptr)
        {
            if (s_ImplAndroidJavaObject == null)
            {
                s_ImplAndroidJavaObject = typeof(AndroidJavaObject).GetConstructor((BindingFlags)0xFFFFFF, null, new Type[] { typeof(IntPtr) }, null);
            }

            return (AndroidJavaObject)s_ImplAndroidJavaObject.Invoke(new object[] { i_ptr } );
        }

        /// <summary>
        /// The raw pointer is read once here; IsNull and androidPtr use this copy, which Dispose
        /// resets to zero.
        /// </summary>
        public  AndroidPtr(AndroidJavaObject javaObj)
        {
            m_SealedPtr = javaObj;
            m_RawPtr = m_SealedPtr.GetRawObject();
        }
        public virtual void Dispose()
        {
            m_SealedPtr.Dispose();
            m_SealedPtr = null;
            m_RawPtr = NULL_PTR;
        }

        public virtual bool IsNull { get { return m_RawPtr == NULL_PTR; } }
        public virtual IntPtr androidPtr { get { return m_RawPtr; } }
        public virtual AndroidJavaObject unityPtr { get { return m_SealedPtr; } }
    }
    public class NativeThread
    {
        protected bool m_IsRunning;
        protected bool m_IsLooping;
        protected UnityEngine.AndroidJavaRunnable m_DelRunnable;
        protected UnityEngine.AndroidJavaObject m_ObjRunnable;

        protected UnityEngine.AndroidJavaObject m_Thread;
        protected UnityEngine.AndroidJavaObject m_Handler;

        /// <summary>
        /// Start and StartLoop invoke the delegate given here; Start2 instead posts the Java
        /// runnable from the other constructor.
        /// </summary>
        public NativeThread(AndroidJavaRunnable runnable)
        {
            m_IsRunning = false;
            m_DelRunnable = runnable;
        }
        public NativeThread(AndroidJavaObject runnable)
        {
            m_IsRunning = false;
            m_ObjRunnable = runnable;
        }

        public virtual void Start()
        {
            if (m_IsRunning) Abort();

            m_Thread = new UnityEngine.AndroidJavaObject("android.os.HandlerThread", "handler thread");
            m_Thread.Call("start");
            m_Handler = new UnityEngine.AndroidJavaObject("android.os.Handler", m_Thread.Call<UnityEngine.AndroidJavaObject>("getLooper"));
            m_Handler.Call<bool>("post", new AndroidJavaRunnable(m_DelRunnable.Invoke));
            m_IsLooping = false;
            m_IsRunning = true;
        }
        public virtual void Start2()
        {
            if (m_IsRunning) Abort();

            m_Thread = new UnityEngine.AndroidJavaObject("android.os.HandlerThread", "handler thread");
            m_Thread.Call("start");
            m_Handler = new UnityEngine.AndroidJavaObject("android.os.Handler", m_Thread.Call<UnityEngine.AndroidJavaObject>("getLooper"));
            m_Handler.Call<bool>("post", m_ObjRunnable);
            m_IsLooping = false;
            m_IsRunning = true;
        }
        public virtual void StartLoop()
        {
            if (m_IsRunning) Abort();

            m_Thread = new UnityEngine.AndroidJavaObject("android.os.HandlerThread", "handler thread");
            m_Thread.Call("start");
            // Unlike Start, the handler is an android.unity.SafeLoopHandler, and m_IsLooping
            // records that Abort must call its stop method.
            m_Handler = new UnityEngine.AndroidJavaObject("android.unity.SafeLoopHandler", m_Thread.Call<UnityEngine.AndroidJavaObject>("getLooper"));
            m_Handler.Call<bool>("post", new AndroidJavaRunnable(m_DelRunnable.Invoke));
            m_IsLooping = true;
            m_IsRunning = true;
        }
        /// <summary>
        /// Does nothing when not running. The thread is quit with quitSafely before its wrapper and
        /// the handler's are freed and the running flag is cleared.
        /// </summary>
        public virtual void Abort()
        {
            if (!m_IsRunning)
                return;

            if(m_IsLooping)
            {
                m_Handler.Call("stop");
                m_IsLooping = false;
            }
            if (m_ObjRunnable != null)
            {
                m_ObjRunnable.Call("stop");
                AndroidPtr.Free(ref m_ObjRunnable);
            }

            m_Thread.Call("quitSafely");
            AndroidPtr.Free(ref m_Thread);
            AndroidPtr.Free(ref m_Handler);
            m_IsRunning = false;
        }
    }
}
