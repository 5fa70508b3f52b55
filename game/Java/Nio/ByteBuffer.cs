/*
 * Wraps java.nio.ByteBuffer, creating heap or direct buffers through its static factories and
 * calling array and clear through raw JNI method IDs that are looked up once and shared by every
 * instance.
 */
using System;
using UnityEngine;

using Android.Os;

namespace Java.Nio
{
    public class ByteBuffer : AndroidPtr
    {
        public static readonly byte[] EMPTY_BUFFER = new byte[0];

        protected static string classPath = "java.nio.ByteBuffer";
        internal static AndroidJavaClass s_SealedPtr = new AndroidJavaClass(classPath);
        internal static IntPtr s_ImplArray = NULL_PTR;
        internal static IntPtr s_ImplClear = NULL_PTR;

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(s_SealedPtr.CallStatic<AndroidJavaObject>("allocate", capacity));
        }
        public static ByteBuffer AllocateDirect(int capacity)
        {
            return new ByteBuffer(s_SealedPtr.CallStatic<AndroidJavaObject>("allocateDirect", capacity));
        }


        /// <summary>
        /// The method IDs are resolved from the class of the first wrapped object and reused by all
        /// later instances.
        /// </summary>
        public ByteBuffer(AndroidJavaObject javaObj) : base(javaObj)
        {
            if (s_ImplArray == NULL_PTR)
            {
                IntPtr classPtr = javaObj.GetRawClass();
                s_ImplArray = AndroidJNI.GetMethodID(classPtr, "array", "()[B");
                s_ImplClear = AndroidJNI.GetMethodID(classPtr, "clear", "()Ljava/nio/Buffer;");
            }
        }
        /// <summary>
        /// Copies the Java backing array into a new managed array and deletes the local reference;
        /// a null Java result gives the shared EMPTY_BUFFER, so callers must not write into an
        /// empty result.
        /// </summary>
        public byte[] Array()
        {
            IntPtr ptr = AndroidJNI.CallObjectMethod(m_RawPtr, s_ImplArray, s_EmptyArgs);
            if (ptr == NULL_PTR)
                return EMPTY_BUFFER;
            byte[] array = AndroidJNI.FromByteArray(ptr);
            AndroidJNI.DeleteLocalRef(ptr);
            return array;
        }
        public ByteBuffer Clear()
        {
            // The Java return value is released; this wrapper is returned so calls can be chained.
            AndroidJNI.DeleteLocalRef(AndroidJNI.CallObjectMethod(m_RawPtr, s_ImplClear, s_EmptyArgs));
            return this;
        }
    }
}
