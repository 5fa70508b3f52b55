// Stand-in for the Unity engine: the player loop (scenes, messages, coroutines, destroy, instantiate) driven by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameTime = 1f / 60f;
        public static bool QuitRequested { get; internal set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static string pendingScene;
        internal static AsyncOperation pendingOp;
        internal static int buildingAsset;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static int suspend;

        // ---- host API
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }
        // Builds a prefab: objects created inside build() are assets (no messages run on them) until instantiated.
        public static GameObject RegisterPrefab(string path, Action<GameObject> build)
        {
            buildingAsset++;
            GameObject go;
            try { go = new GameObject(path.Substring(path.LastIndexOf('/') + 1)); build(go); }
            finally { buildingAsset--; }
            resources[path] = go;
            return go;
        }
        public static void LoadScene(string name) { LoadNow(name); }
        public static void Pause(bool paused)
        {
            foreach (var mb in behaviours.ToArray()) if (mb.live && !mb.dead) Call(mb, "OnApplicationPause", new object[] { paused });
        }
        public static void RunFor(float seconds)
        {
            for (double t = 0; t < seconds - 1e-6; t += FrameTime) Frame();
        }
        public static void Frame()
        {
            if (pendingScene != null)
            {
                string n = pendingScene; var op = pendingOp;
                pendingScene = null; pendingOp = null;
                LoadNow(n);
                if (op != null) op.isDone = true;
            }
            Input.BeginFrame();
            Time.frameCount++;
            // Real time, scaled time and deltaTime all advance by the fixed FrameTime each frame,
            // not by the wall clock as in Unity; with the defaults, each frame adds 1/60 s to each
            // of them.
            Time.realD += FrameTime;
            Time.dt = Math.Min(FrameTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.timeD += Time.dt;
            Starts();
            while (Time.fixedDeltaTime > 0f && Time.fixedD + Time.fixedDeltaTime <= Time.timeD + 1e-7)
            {
                Time.fixedD += Time.fixedDeltaTime;
                Time.inFixed = true;
                try
                {
                    Each("FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                    Resume(c => c.wait is WaitForFixedUpdate);
                }
                finally { Time.inFixed = false; }
                Starts();
            }
            Each("Update");
            Resume(c => c.frame < Time.frameCount && (c.wait == null || c.wait is double d && Time.timeD >= d
                || c.wait is AsyncOperation a && a.isDone || c.wait is Coroutine w && w.done));
            Starts();
            Each("LateUpdate");
            Resume(c => c.wait is WaitForEndOfFrame);
            // Queued Destroy calls take effect here, after LateUpdate and the end-of-frame
            // coroutines; Unity carries them out after the Update loop and before rendering, so
            // its WaitForEndOfFrame coroutines already see those objects gone.
            while (true)
            {
                var due = doomed.Where(d => d.Value <= Time.timeD).ToList();
                if (due.Count == 0) break;
                doomed.RemoveAll(d => d.Value <= Time.timeD);
                foreach (var d in due) DestroyNow(d.Key);
            }
        }
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.par is null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); pending.Clear(); doomed.Clear();
            scenes.Clear(); resources.Clear();
            pendingScene = null; pendingOp = null; suspend = 0; buildingAsset = 0;
            QuitRequested = false; FrameTime = 1f / 60f;
            Time.Reset(); Input.Reset(); Application.Reset(); Physics.Reset();
            Screen.width = 1920; Screen.height = 1080; Screen.lockCursor = false; Cursor.visible = true; LightmapSettings.lightProbes = null;
        }

        // ---- scenes
        static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered."); return; }
            foreach (var g in objects.ToArray()) if (!g.dead && g.transform.par is null && !g.keep) DestroyNow(g);
            suspend++;
            try { build(); }
            finally { Unsuspend(); }
        }

        // ---- messages
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo Method(Type t, string name, int args)
        {
            if (methods.TryGetValue((t, name, args), out var m)) return m;
            for (var c = t; m == null && c != null && c != typeof(MonoBehaviour); c = c.BaseType)
            {
                MethodInfo fallback = null;
                foreach (var mi in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != name || mi.IsGenericMethodDefinition) continue;
                    int n = mi.GetParameters().Length;
                    if (n == args) { m = mi; break; }
                    if (n == 0 && args == 1) fallback = fallback ?? mi;
                }
                m = m ?? fallback;
            }
            return methods[(t, name, args)] = m;
        }
        internal static bool Call(MonoBehaviour mb, string name, object[] args)
        {
            var m = Method(mb.GetType(), name, args == null ? 0 : args.Length);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                if (r is IEnumerator e && !mb.dead) StartRoutine(mb, e, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }
        internal static bool Send(GameObject go, string name, object value)
        {
            if (go.asset || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb && !mb.dead) any |= Call(mb, name, value == null ? null : new[] { value });
            return any;
        }
        static void Each(string name)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.dead) Call(mb, name, null);
        }
        static void Starts()
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.live && !mb.started && !mb.dead) { mb.started = true; Call(mb, "Start", null); }
        }

        // ---- activation
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.go.asset || mb.dead || !mb.go.activeInHierarchy) return;
            if (suspend > 0) { pending.Add(mb); return; }
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
            if (mb.en && !mb.live && !mb.dead && mb.go.activeInHierarchy) { mb.live = true; Call(mb, "OnEnable", null); }
        }
        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.live) { mb.live = false; Call(mb, "OnDisable", null); }
            foreach (var c in routines) if (c.owner == mb) c.done = true;
        }
        internal static void ActiveChanged(GameObject go, bool on)
        {
            if (go.asset) return;
            foreach (var c in go.comps.ToArray())
                if (c is MonoBehaviour mb) { if (on) Activate(mb); else Deactivate(mb); }
            foreach (var k in go.transform.kids.ToArray()) if (k.go.self) ActiveChanged(k.go, on);
        }
        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.go.asset || mb.dead || !mb.awoken || !mb.go.activeInHierarchy) return;
            if (mb.en && !mb.live) { mb.live = true; Call(mb, "OnEnable", null); }
            else if (!mb.en && mb.live) { mb.live = false; Call(mb, "OnDisable", null); }
        }
        static void Unsuspend()
        {
            if (--suspend > 0) return;
            while (pending.Count > 0)
            {
                var list = pending.ToArray();
                pending.Clear();
                foreach (var mb in list) Activate(mb);
            }
        }
        // ---- destroy
        internal static void QueueDestroy(Object o, float t) { doomed.Add(new KeyValuePair<Object, double>(o, Time.timeD + t)); }
        internal static void DestroyNow(Object o)
        {
            if (o is null || o.dead) return;
            if (o is GameObject g)
            {
                var all = g.InChildren(typeof(Transform), true).Select(t => t.go).ToArray();
                foreach (var x in all) foreach (var c in x.comps.ToArray()) if (c is MonoBehaviour mb) Deactivate(mb);
                foreach (var x in all) foreach (var c in x.comps.ToArray()) if (c is MonoBehaviour mb && mb.awoken && !mb.dead) Call(mb, "OnDestroy", null);
                if (!(g.transform.par is null)) g.transform.par.kids.Remove(g.transform);
                foreach (var x in all) { x.dead = true; foreach (var c in x.comps) c.dead = true; }
                objects.RemoveAll(x => x.dead);
                behaviours.RemoveAll(x => x.dead);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Deactivate(mb);
                    if (mb.awoken) Call(mb, "OnDestroy", null);
                    behaviours.Remove(mb);
                }
                c.go.comps.Remove(c);
                c.dead = true;
            }
            else o.dead = true;
        }

        // ---- instantiate
        internal static Object Clone(Object original, Transform parent, bool stays, Tuple<Vector3, Quaternion> pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var o = original.Dup(); o.name = original.name + "(Clone)"; return o; }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Object, Object>>();
            suspend++;
            try
            {
                var root = CloneTree(src, map, pairs);
                foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
                root.name = src.name + "(Clone)";
                var rt = root.transform;
                Vector3 wp = pose != null ? pose.Item1 : src.transform.position;
                Quaternion wr = pose != null ? pose.Item2 : src.transform.rotation;
                rt.SetParent(parent, false);
                if (pose != null || parent is null || stays) { rt.position = wp; rt.rotation = wr; }
                if (root.activeInHierarchy) ActiveChanged(root, true);
                return map[original];
            }
            finally { Unsuspend(); }
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Object, Object>> pairs)
        {
            var st = src.transform;
            var g = st is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            var t = g.transform;
            g.self = src.self; g.layer = src.layer; g.tag = src.tag;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            map[src] = g; map[st] = t;
            if (st is RectTransform) pairs.Add(new KeyValuePair<Object, Object>(st, t));
            foreach (var c in src.comps)
            {
                if (c is Transform) continue;
                var d = g.AddRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)d).en = b.en;
                map[c] = d;
                pairs.Add(new KeyValuePair<Object, Object>(c, d));
            }
            foreach (var k in st.kids)
            {
                var kt = CloneTree(k.go, map, pairs).transform;
                kt.par = t;
                t.kids.Add(kt);
            }
            return g;
        }

        // Unity's serialization rules: what a clone copies from its original.
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<Type> bookkeeping = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object), typeof(ValueType) };
        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && !bookkeeping.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || t.Assembly == engine || f.IsDefined(typeof(SerializeField), false)) && Supported(f.FieldType, false))
                        f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }
        static bool Supported(Type t, bool inner)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return !inner && t.GetArrayRank() == 1 && Supported(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inner && Supported(t.GetGenericArguments()[0], true);
            if (t.Assembly == engine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }
        static object CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) { var o = v as Object; return o is null ? null : map.TryGetValue(o, out var m) ? m : o; }
            if (t == typeof(string)) return v ?? "";
            if (t.IsPrimitive || t.IsEnum || t.IsValueType && t.Assembly == engine) return v;
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var src = v as Array;
                var a = Array.CreateInstance(et, src == null ? 0 : src.Length);
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(src.GetValue(i), et, map, depth), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(t);
                if (v != null) foreach (var x in (IList)v) l.Add(CopyValue(x, et, map, depth));
                return l;
            }
            if (depth > 7) return t.IsValueType ? v : null;
            object r = t.IsValueType ? Activator.CreateInstance(t) : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            if (v != null) CopyFields(v, r, t, map, depth + 1);
            return r;
        }

        // ---- queries
        internal static IEnumerable<Object> Find(Type type, bool all)
        {
            var gos = objects.Where(g => !g.dead && (all || g.activeInHierarchy)).ToArray();
            if (type == typeof(GameObject)) return gos;
            return gos.SelectMany(g => g.comps).Where(type.IsInstanceOfType);
        }

        // ---- coroutines
        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e, string method)
        {
            if (mb.dead || mb.go.asset || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, method = method };
            c.stack.Push(e);
            routines.Add(c);
            Step(c);
            return c;
        }
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; break; }
                if (c.done) break;
                if (!more) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
                var y = top.Current;
                c.frame = Time.frameCount;
                if (y is IEnumerator ie) { c.stack.Push(ie); continue; }
                c.wait = y is WaitForSeconds w ? Time.timeD + w.seconds
                    : y is Coroutine || y is AsyncOperation || y is WaitForEndOfFrame || y is WaitForFixedUpdate ? y : null;
                return;
            }
            foreach (var r in routines.ToArray())
                if (!r.done && ReferenceEquals(r.wait, c)) { r.wait = null; Step(r); }
        }
        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in routines.ToArray())
                if (!c.done && ready(c)) { c.wait = null; Step(c); }
            routines.RemoveAll(c => c.done);
        }
    }
}
