// Stand-in for the Unity engine's Android bridge: AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJavaRunnable, AndroidJNI, jvalue.
using System;
using System.Reflection;
using JavaSide;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public struct jvalue
    {
        public int i;
        public IntPtr l;
    }

    /// <summary>
    /// A reference to one Java-side object. Arguments go to Java as Unity marshals them (a byte[]
    /// is copied, so Java's writes into it do not come back); results come back converted to T.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        object m_Object;
        bool m_Disposed;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_Object = Jvm.New(Jvm.FindClass(className), Jvm.ToJava(args));
        }

        internal AndroidJavaObject(IntPtr jobject)
        {
            m_Object = Jvm.Deref(jobject);
        }

        internal object Target
        {
            get
            {
                if (m_Disposed)
                    throw new ObjectDisposedException("AndroidJavaObject");
                return m_Object;
            }
        }

        Type JavaClass { get { JClass c = Target as JClass; return c != null ? c.type : Target.GetType(); } }

        public void Call(string methodName, params object[] args)
        {
            Jvm.Call(JavaClass, Target, methodName, Jvm.ToJava(args));
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Jvm.FromJava<T>(Jvm.Call(JavaClass, Target, methodName, Jvm.ToJava(args)));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Jvm.Call(JavaClass, null, methodName, Jvm.ToJava(args));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Jvm.FromJava<T>(Jvm.Call(JavaClass, null, methodName, Jvm.ToJava(args)));
        }

        public T GetStatic<T>(string fieldName)
        {
            return Jvm.FromJava<T>(Jvm.GetStatic(JavaClass, fieldName));
        }

        public IntPtr GetRawObject()
        {
            return Jvm.Ref(Target);
        }

        public IntPtr GetRawClass()
        {
            return Jvm.Ref(JClass.Of(JavaClass));
        }

        public void Dispose()
        {
            m_Disposed = true;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Jvm.Ref(JClass.Of(Jvm.FindClass(className))))
        {
        }
    }

    /// <summary>
    /// Implements a Java interface in C#: Java calls arrive at this object's method of the same
    /// name (public or not), Java objects as AndroidJavaObject.
    /// </summary>
    public class AndroidJavaProxy
    {
        internal readonly Proxy m_JavaObject;

        public AndroidJavaProxy(string javaInterface)
        {
            m_JavaObject = new Proxy(Invoke);
        }

        object Invoke(string methodName, object[] javaArgs)
        {
            object[] args = Array.ConvertAll(javaArgs, Jvm.ToCSharp);
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                if (m.Name == methodName && m.GetParameters().Length == args.Length)
                    return Jvm.ToJava(Jvm.Invoke(m, this, args));
            throw new Exception("No such proxy method: " + GetType() + "." + methodName);
        }
    }

    /// <summary>
    /// Raw calls on handles (IntPtr) to the same Java-side objects that AndroidJavaObject refers to.
    /// </summary>
    public static class AndroidJNI
    {
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig)
        {
            Type type = ((JClass)Jvm.Deref(clazz)).type;
            string kinds = "";
            for (int i = 1; sig[i] != ')'; i++)
            {
                kinds += sig[i];
                while (sig[i] == '[')
                    i++;
                if (sig[i] == 'L')
                    i = sig.IndexOf(';', i);
            }
            foreach (MethodInfo m in type.GetMethods())
                if (m.Name == name && m.GetParameters().Length == kinds.Length)
                    return Jvm.Ref(new JMethod(name, kinds));
            return IntPtr.Zero;
        }

        static object Call(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            object target = Jvm.Deref(obj);
            JMethod method = (JMethod)Jvm.Deref(methodID);
            object[] javaArgs = new object[method.kinds.Length];
            for (int i = 0; i < javaArgs.Length; i++)
                javaArgs[i] = method.kinds[i] == 'I' ? args[i].i : Jvm.Deref(args[i].l);
            return Jvm.Call(target.GetType(), target, method.name, javaArgs);
        }

        /// <summary>The result is a local reference: the caller frees it with DeleteLocalRef.</summary>
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            return Jvm.LocalRef(Call(obj, methodID, args));
        }

        public static int CallIntMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            return (int)Call(obj, methodID, args);
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
            Jvm.DeleteLocalRef(obj);
        }

        /// <summary>A new Java array holding a copy of the bytes, as a local reference.</summary>
        public static IntPtr ToByteArray(byte[] array)
        {
            return Jvm.LocalRef(array.Clone());
        }

        public static IntPtr NewStringUTF(string bytes)
        {
            return Jvm.LocalRef(bytes);
        }

        public static byte[] FromByteArray(IntPtr array)
        {
            return (byte[])((byte[])Jvm.Deref(array)).Clone();
        }
    }
}
