/*
 * Wraps java.util.UUID objects parsed from strings, with overloads that return a new wrapper,
 * assign one by reference, or fill an array.
 */
using UnityEngine;

using Android.Os;

namespace Java.Util
{
    public class UUID : AndroidPtr
    {
        protected static string classPath = "java.util.UUID";
        internal static AndroidJavaClass s_SealedPtr = new AndroidJavaClass(classPath);

        public static UUID FromString(string uuid)
        {
            if(!string.IsNullOrEmpty(uuid))
                return new UUID(s_SealedPtr.CallStatic<AndroidJavaObject>("fromString", uuid));

            return null;
        }
        /// <summary>
        /// A null or empty string leaves ptr unchanged.
        /// </summary>
        public static void FromString(ref UUID ptr, string uuid)
        {
            if (!string.IsNullOrEmpty(uuid))
                ptr = new UUID(s_SealedPtr.CallStatic<AndroidJavaObject>("fromString", uuid));
        }
        public static void FromString(UUID[] ptrs, string[] uuids)
        {
            // Counts down from the shorter length, so with 3 wrappers and 5 strings only indexes
            // 2, 1 and 0 are filled; empty strings leave their slot as it was.
            for (int i = Mathf.Min(ptrs.Length, uuids.Length); --i >= 0; )
                if (!string.IsNullOrEmpty(uuids[i]))
                    ptrs[i] = new UUID(s_SealedPtr.CallStatic<AndroidJavaObject>("fromString", uuids[i]));
        }

        
        public UUID(AndroidJavaObject javaObj) : base(javaObj)
        {
        }
    }
}
