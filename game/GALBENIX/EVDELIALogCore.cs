/*
 * Sends log messages to Unity's console or, on Android, to the static methods of android.util.Log
 * through a Java class handle. GetAndroidLogClass has to run before any LOG call on Android,
 * because it fills the static field that all four LOG methods share. Each LOG method picks its
 * Java method by a one-letter name and catches any failure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GALBENIX {
    public class EVDELIALogCore {
        /// <summary>
        /// Stays null until GetAndroidLogClass runs on Android. Every LOG call on Android before that
        /// throws inside its try and is reported through Debug.LogError instead.
        /// </summary>
        private static AndroidJavaClass mAndroidJavaClass = null;

        /// <summary>
        /// These names match the android.util.Log methods i, d, w and e, which take a tag and a
        /// message and return an int, so CallStatic&lt;int&gt; is used.
        /// </summary>
        private static readonly string LOGI_FUN_NAME = "i";
        private static readonly string LOGD_FUN_NAME = "d";
        private static readonly string LOGW_FUN_NAME = "w";
        private static readonly string LOGE_FUN_NAME = "e";

        public static void GetAndroidLogClass() {
            // Only Android has the Java class. Every other platform is skipped.
            if (Application.platform != RuntimePlatform.Android) {
                return;
            }

            // The guard makes repeated calls reuse the first handle instead of creating another
            // one.
            if (mAndroidJavaClass == null) {
                mAndroidJavaClass = new AndroidJavaClass("android.util.Log");
            }
        }

        public static void LOGI(string tag, string msg) {
            if (Application.platform != RuntimePlatform.Android) {
                // Off Android the tag is dropped, and only msg reaches the Unity console.
                Debug.Log(msg);
                return;
            }

            try {
                // The call's int result is discarded.
                mAndroidJavaClass
                .CallStatic<int>(LOGI_FUN_NAME, tag, msg);
            } catch (System.Exception _e) {
                Debug.LogError("call logi error:" + _e.Message);
            }
        }

        public static void LOGD(string tag, string msg) {
            if (Application.platform != RuntimePlatform.Android) {
                Debug.Log(msg);
                return;
            }

            try {
                mAndroidJavaClass
                .CallStatic<int>(LOGD_FUN_NAME, tag, msg);
            } catch (System.Exception _e) {
                Debug.LogError("call logd error:" + _e.Message);
            }
        }

        public static void LOGW(string tag, string msg) {
            if (Application.platform != RuntimePlatform.Android) {
                Debug.Log(msg);
                return;
            }

            try {
                mAndroidJavaClass
                .CallStatic<int>(LOGW_FUN_NAME, tag, msg);
            } catch (System.Exception _e) {
                Debug.LogError("call logw error:" + _e.Message);
            }
        }

        public static void LOGE(string tag, string msg) {
            if (Application.platform != RuntimePlatform.Android) {
                // Only LOGE uses Debug.LogError off Android; LOGI, LOGD and LOGW all show up as
                // plain Debug.Log entries.
                Debug.LogError(msg);
                return;
            }

            try {
                mAndroidJavaClass
                .CallStatic<int>(LOGE_FUN_NAME, tag, msg);
            } catch (System.Exception _e) {
                // The report keeps only the exception message, not the tag or msg that failed to
                // log.
                Debug.LogError("call loge error:" + _e.Message);
            }
        }
    }
}
