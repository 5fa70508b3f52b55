// Stand-in for the Java VM behind the engine's Android bridge: Java classes by name, object handles, calls by method name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace JavaSide
{
    /// <summary>
    /// Names the Java class that a C# class plays; the bridge finds it by that name in any loaded
    /// assembly that references this one. Its public members are the Java class's members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class JavaClassAttribute : Attribute
    {
        public readonly string name;

        public JavaClassAttribute(string name)
        {
            this.name = name;
        }
    }

    [JavaClass("java.lang.Object")]
    public class JObject
    {
        public bool equals(object o) { return Equals(o); }
        public int hashCode() { return GetHashCode(); }
    }

    [JavaClass("java.lang.Runnable")]
    public interface Runnable
    {
        void run();
    }

    /// <summary>
    /// The Java object standing for an AndroidJavaProxy or an AndroidJavaRunnable: Java code calls
    /// invoke(method, args) (or run()) and the call goes to C#.
    /// </summary>
    public sealed class Proxy : JObject, Runnable
    {
        readonly Func<string, object[], object> m_Invoke;

        internal Proxy(Func<string, object[], object> invoke) { m_Invoke = invoke; }

        public object invoke(string method, params object[] args) { return m_Invoke(method, args); }
        public void run() { invoke("run"); }
    }

    /// <summary>java.lang.Class: one per Java-side type.</summary>
    sealed class JClass
    {
        static readonly Dictionary<Type, JClass> s_Classes = new Dictionary<Type, JClass>();
        public readonly Type type;

        JClass(Type type) { this.type = type; }

        public static JClass Of(Type type)
        {
            lock (s_Classes)
            {
                JClass c;
                if (!s_Classes.TryGetValue(type, out c))
                    s_Classes.Add(type, c = new JClass(type));
                return c;
            }
        }
    }

    sealed class JMethod
    {
        public readonly string name;
        /// <summary>Each parameter's first signature letter: 'I' is passed as jvalue.i, the rest as jvalue.l.</summary>
        public readonly string kinds;

        public JMethod(string name, string kinds) { this.name = name; this.kinds = kinds; }
    }

    static class Jvm
    {
        static readonly object s_Lock = new object();
        static readonly Dictionary<object, IntPtr> s_Handles = new Dictionary<object, IntPtr>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<IntPtr, object> s_Objects = new Dictionary<IntPtr, object>();
        static Dictionary<string, Type> s_Classes;

        public static IntPtr Ref(object o)
        {
            if (o == null)
                return IntPtr.Zero;
            lock (s_Lock)
            {
                IntPtr handle;
                if (!s_Handles.TryGetValue(o, out handle))
                {
                    handle = new IntPtr(0x1000 + 8 * s_Objects.Count);
                    s_Handles.Add(o, handle);
                    s_Objects.Add(handle, o);
                }
                return handle;
            }
        }

        /// <summary>The local references that raw calls handed to this thread and DeleteLocalRef has not freed; JNI's table holds 512.</summary>
        [ThreadStatic] static int t_LocalRefs;

        public static IntPtr LocalRef(object o)
        {
            if (o != null && ++t_LocalRefs > 512)
                throw new Exception("JNI ERROR (app bug): local reference table overflow (max=512)");
            return Ref(o);
        }

        public static void DeleteLocalRef(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
                t_LocalRefs--;
        }

        public static object Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (s_Lock)
                return s_Objects[handle];
        }

        public static Type FindClass(string name)
        {
            name = name.Replace('/', '.');
            lock (s_Lock)
            {
                Type type;
                if (s_Classes != null && s_Classes.TryGetValue(name, out type))
                    return type;
                // Assemblies load as the program runs: look again on every miss.
                s_Classes = new Dictionary<string, Type>();
                Assembly me = typeof(Jvm).Assembly;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a == me || a.GetReferencedAssemblies().Any(r => r.Name == me.GetName().Name))
                        foreach (Type t in a.GetTypes())
                            foreach (JavaClassAttribute at in t.GetCustomAttributes<JavaClassAttribute>(false))
                                s_Classes[at.name] = t;
                if (!s_Classes.TryGetValue(name, out type))
                    throw new Exception("java.lang.ClassNotFoundException: " + name);
                return type;
            }
        }

        public static object New(Type type, object[] args)
        {
            foreach (ConstructorInfo c in type.GetConstructors())
                if (Fits(c.GetParameters(), args))
                    return Invoke(c, null, args);
            throw new Exception("java.lang.NoSuchMethodError: " + type.Name + ".<init>");
        }

        /// <summary>Calls the method of that name whose parameters take the arguments; a null target calls a static one.</summary>
        public static object Call(Type type, object target, string name, object[] args)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            foreach (MethodInfo m in type.GetMethods(flags))
                if (m.Name == name && Fits(m.GetParameters(), args))
                    return Invoke(m, target, args);
            throw new Exception("java.lang.NoSuchMethodError: " + type.Name + "." + name);
        }

        public static object GetStatic(Type type, string name)
        {
            FieldInfo f = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (f == null)
                throw new Exception("java.lang.NoSuchFieldError: " + name);
            return f.GetValue(null);
        }

        static bool Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length)
                return false;
            for (int i = 0; i < ps.Length; i++)
                if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i]))
                    return false;
            return true;
        }

        public static object Invoke(MethodBase m, object target, object[] args)
        {
            try
            {
                ConstructorInfo c = m as ConstructorInfo;
                return c != null ? c.Invoke(args) : m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A C# argument as Java gets it.</summary>
        public static object ToJava(object o)
        {
            AndroidJavaObject obj = o as AndroidJavaObject;
            if (obj != null)
                return obj.Target;
            AndroidJavaProxy proxy = o as AndroidJavaProxy;
            if (proxy != null)
                return proxy.m_JavaObject;
            AndroidJavaRunnable runnable = o as AndroidJavaRunnable;
            if (runnable != null)
                return new Proxy((method, args) => { runnable(); return null; });
            byte[] bytes = o as byte[];
            return bytes != null ? bytes.Clone() : o;
        }

        public static object[] ToJava(object[] args)
        {
            return args == null ? new object[] { null } : Array.ConvertAll(args, ToJava);
        }

        /// <summary>A Java value as C# gets it: strings and primitives as they are, arrays copied, objects wrapped.</summary>
        public static object ToCSharp(object o)
        {
            if (o == null || o is string || o.GetType().IsPrimitive)
                return o;
            byte[] bytes = o as byte[];
            return bytes != null ? bytes.Clone() : new AndroidJavaObject(Ref(o));
        }

        public static T FromJava<T>(object o)
        {
            return (T)ToCSharp(o);
        }
    }
}
