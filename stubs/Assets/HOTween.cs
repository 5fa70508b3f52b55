// Stand-in for the HOTween tweening library: HOTween, TweenParms, Tweener, Sequence, plug-ins, HOTweenComponent.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Holoville.HOTween
{
    /// <summary>
    /// HOTween's EaseType offers many more curves, Linear and the sine, expo and elastic-in
    /// families among them; this stub keeps only six, and any value that none of the switch cases
    /// in Ease handles falls to the EaseOutQuad formula.
    /// </summary>
    public enum EaseType { EaseOutQuad, EaseInOutQuad, EaseInOutCubic, EaseOutQuint, EaseOutBack, EaseOutElastic }

    /// <summary>Runs every playing tween on the engine's frame loop, with the scaled frame time.</summary>
    public static class HOTween
    {
        static readonly List<ABSTweenComponent> playing = new List<ABSTweenComponent>();
        static Runner runner;

        class Runner : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in playing.ToArray())
                    if (!t.Step(Time.deltaTime)) playing.Remove(t);
            }
        }

        internal static void Play(ABSTweenComponent t)
        {
            if (runner == null)
            {
                // A runner gone with the scene means the engine was reset: its tweens went with it.
                playing.Clear();
                var go = new GameObject("HOTween");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            if (!playing.Contains(t)) playing.Add(t);
        }
        internal static void Stop(ABSTweenComponent t) { playing.Remove(t); }

        public static Tweener To(object target, float duration, string propName, object endValue) { return To(target, duration, propName, endValue, false); }
        public static Tweener To(object target, float duration, string propName, object endValue, bool isRelative) { return To(target, duration, new TweenParms().Prop(propName, endValue, isRelative)); }
        public static Tweener To(object target, float duration, string propName, object endValue, bool isRelative, EaseType easeType, float delay)
        {
            return To(target, duration, new TweenParms().Prop(propName, endValue, isRelative).Ease(easeType).Delay(delay));
        }
        public static Tweener To(object target, float duration, TweenParms parms) { return new Tweener(target, duration, parms, false); }

        public static Tweener From(object target, float duration, string propName, object fromValue, bool isRelative, EaseType easeType, float delay)
        {
            return From(target, duration, new TweenParms().Prop(propName, fromValue, isRelative).Ease(easeType).Delay(delay));
        }
        public static Tweener From(object target, float duration, TweenParms parms) { return new Tweener(target, duration, parms, true); }

        /// <summary>Starts from the given (usually relative) offset and springs back to the current
        /// value, oscillating with the given period (a fraction of the duration) as it settles.</summary>
        public static Tweener Shake(object target, float duration, TweenParms parms, float shakeAmplitude, float shakePeriod)
        {
            parms.ease = EaseType.EaseOutElastic;
            parms.amplitude = shakeAmplitude;
            parms.period = shakePeriod;
            return new Tweener(target, duration, parms, true);
        }

        /// <summary>Stops every tween of the target, also inside sequences; returns how many.</summary>
        public static int Kill(object target)
        {
            int n = 0;
            foreach (var t in playing.ToArray())
            {
                if (t is Tweener tw && ReferenceEquals(tw.target, target)) { tw.Kill(); n++; }
                else if (t is Sequence s) foreach (var item in s.items) if (!item.killed && ReferenceEquals(item.target, target)) { item.Kill(); n++; }
            }
            return n;
        }
        public static void Kill(Tweener tweener) { if (tweener != null) tweener.Kill(); }
    }

    public abstract class ABSTweenComponent
    {
        /// <summary>Advances by dt; false once finished.</summary>
        internal abstract bool Step(float dt);
    }

    public class TweenParms
    {
        internal readonly List<Tuple<string, object, bool>> props = new List<Tuple<string, object, bool>>();
        internal EaseType ease = EaseType.EaseOutQuad;
        internal float delay, amplitude, period = 0.3f;
        /// <summary>
        /// HOTween lets callers set a completion callback through the public TweenParms.OnComplete,
        /// along with loops and other options; this stub has no such methods, so only
        /// HOTweenComponent, through this internal field, can attach one.
        /// </summary>
        internal Action onComplete;

        public TweenParms Prop(string propName, object endValue) { return Prop(propName, endValue, false); }
        public TweenParms Prop(string propName, object endValue, bool isRelative) { props.Add(Tuple.Create(propName, endValue, isRelative)); return this; }
        public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
        public TweenParms Delay(float delay) { this.delay = delay; return this; }
    }

    public class Tweener : ABSTweenComponent
    {
        class PropTween
        {
            public FieldInfo field;
            public PropertyInfo prop;
            public Type type;
            public object value;
            public bool relative;
            public int axis = -1;          // a plug-in's single Vector3 axis
            public float[] start, end;
        }

        internal readonly object target;
        internal bool killed;
        internal Sequence owner;
        readonly float duration;
        readonly bool isFrom;
        readonly TweenParms parms;
        readonly List<PropTween> props = new List<PropTween>();
        float elapsed;
        bool started;

        internal Tweener(object target, float duration, TweenParms parms, bool isFrom)
        {
            this.target = target;
            this.duration = duration;
            this.parms = parms;
            this.isFrom = isFrom;
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var p in parms.props)
            {
                var pt = new PropTween { relative = p.Item3, value = p.Item2 };
                for (var t = target.GetType(); t != null && pt.field == null && pt.prop == null; t = t.BaseType)
                {
                    pt.prop = t.GetProperty(p.Item1, flags | BindingFlags.DeclaredOnly);
                    if (pt.prop == null || !pt.prop.CanWrite) { pt.prop = null; pt.field = t.GetField(p.Item1, flags | BindingFlags.DeclaredOnly); }
                }
                if (pt.field == null && pt.prop == null)
                {
                    Debug.LogWarning("HOTween: " + target.GetType().Name + " has no property or field \"" + p.Item1 + "\"");
                    continue;
                }
                pt.type = pt.field != null ? pt.field.FieldType : pt.prop.PropertyType;
                if (p.Item2 is ABSTweenPlugin plug) { pt.axis = plug.axis; pt.value = plug.endValue; }
                props.Add(pt);
            }
            if (isFrom) Begin();   // a From tween shows its start value at once
            HOTween.Play(this);
        }

        object Get(PropTween p) { return p.field != null ? p.field.GetValue(target) : p.prop.GetValue(target); }
        void Set(PropTween p, object v) { if (p.field != null) p.field.SetValue(target, v); else p.prop.SetValue(target, v); }

        float[] Current(PropTween p)
        {
            var c = Comps(Get(p));
            return p.axis < 0 ? c : new[] { c[p.axis] };
        }

        void Begin()
        {
            started = true;
            foreach (var p in props)
            {
                float[] cur = Current(p), given = Comps(p.value);
                Array.Resize(ref given, cur.Length);
                float[] other = p.relative ? Add(cur, given, p) : given;
                p.start = isFrom ? other : cur;
                p.end = isFrom ? cur : other;
            }
            Apply(0f);
        }

        float[] Add(float[] a, float[] b, PropTween p)
        {
            if (p.type == typeof(Quaternion) && p.axis < 0)
                return Comps((Quaternion)Make(a, typeof(Quaternion)) * (Quaternion)Make(b, typeof(Quaternion)));
            var r = new float[a.Length];
            for (int i = 0; i < r.Length; i++) r[i] = a[i] + b[i];
            return r;
        }

        void Apply(float t)
        {
            float e = Ease(parms.ease, t, parms.amplitude, parms.period);
            foreach (var p in props)
            {
                if (p.type == typeof(Quaternion) && p.axis < 0)
                {
                    Set(p, Quaternion.SlerpUnclamped((Quaternion)Make(p.start, p.type), (Quaternion)Make(p.end, p.type), e));
                    continue;
                }
                var v = new float[p.start.Length];
                for (int i = 0; i < v.Length; i++) v[i] = p.start[i] + (p.end[i] - p.start[i]) * e;
                if (p.axis >= 0)
                {
                    var whole = Comps(Get(p));
                    whole[p.axis] = v[0];
                    v = whole;
                }
                Set(p, Make(v, p.type));
            }
        }

        internal override bool Step(float dt)
        {
            if (killed || (target is Object o && o == null)) return false;
            elapsed += dt;
            if (elapsed < parms.delay) return true;
            if (!started) Begin();
            float t = duration > 0f ? Math.Min(1f, (elapsed - parms.delay) / duration) : 1f;
            Apply(t);
            if (t < 1f) return true;
            if (parms.onComplete != null) parms.onComplete();
            return false;
        }

        /// <summary>
        /// In HOTween, Kill is public on every tween; here it is internal, so outside code can stop
        /// a tween only through HOTween.Kill.
        /// </summary>
        internal void Kill()
        {
            killed = true;
            HOTween.Stop(this);
        }

        /// <summary>Rewinds to the start values and plays again.</summary>
        public void Restart()
        {
            if (killed) return;
            elapsed = 0f;
            if (started) Apply(0f);
            if (owner == null) HOTween.Play(this);
        }

        internal float Duration { get { return parms.delay + duration; } }

        static float Ease(EaseType ease, float t, float a, float p)
        {
            switch (ease)
            {
                case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case EaseType.EaseInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case EaseType.EaseOutQuint: return 1f + (float)Math.Pow(t - 1f, 5);
                case EaseType.EaseOutBack:
                    {
                        const float s = 1.70158f;
                        float u = t - 1f;
                        return u * u * ((s + 1f) * u + s) + 1f;
                    }
                case EaseType.EaseOutElastic:
                    {
                        if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                        if (p <= 0f) p = 0.3f;
                        float shift = a <= 1f ? p / 4f : p / (2f * Mathf.PI) * (float)Math.Asin(1f / a);
                        if (a < 1f) a = 1f;
                        return a * (float)Math.Pow(2, -10f * t) * (float)Math.Sin((t - shift) * 2f * Mathf.PI / p) + 1f;
                    }
                default: return -t * (t - 2f);
            }
        }

        // Tweenable values as float components, and back.
        static float[] Comps(object v)
        {
            switch (v)
            {
                case float f: return new[] { f };
                case int i: return new float[] { i };
                case double d: return new[] { (float)d };
                case Vector2 v2: return new[] { v2.x, v2.y };
                case Vector3 v3: return new[] { v3.x, v3.y, v3.z };
                case Vector4 v4: return new[] { v4.x, v4.y, v4.z, v4.w };
                case Quaternion q: return new[] { q.x, q.y, q.z, q.w };
                case Color c: return new[] { c.r, c.g, c.b, c.a };
                case Color32 c32: return Comps((Color)c32);
                default: throw new ArgumentException("HOTween: cannot tween a value of type " + (v == null ? "null" : v.GetType().Name));
            }
        }
        static object Make(float[] c, Type t)
        {
            float x(int i) => i < c.Length ? c[i] : 0f;
            if (t == typeof(float)) return x(0);
            if (t == typeof(int)) return (int)Math.Round(x(0));
            if (t == typeof(double)) return (double)x(0);
            if (t == typeof(Vector2)) return new Vector2(x(0), x(1));
            if (t == typeof(Vector3)) return new Vector3(x(0), x(1), x(2));
            if (t == typeof(Vector4)) return new Vector4(x(0), x(1), x(2), x(3));
            if (t == typeof(Quaternion)) return new Quaternion(x(0), x(1), x(2), x(3));
            if (t == typeof(Color)) return new Color(x(0), x(1), x(2), x(3));
            if (t == typeof(Color32)) return (Color32)new Color(x(0), x(1), x(2), x(3));
            throw new ArgumentException("HOTween: cannot tween a member of type " + t.Name);
        }
    }

    /// <summary>Plays its tweens one after another.</summary>
    public class Sequence : ABSTweenComponent
    {
        internal readonly List<Tweener> items = new List<Tweener>();
        int current;

        /// <summary>
        /// HOTween's Sequence can also insert, prepend, append intervals and append callbacks; this
        /// stub can only append tweeners, and they play strictly one after another.
        /// </summary>
        public float Append(Tweener tweener)
        {
            HOTween.Stop(tweener);
            tweener.owner = this;
            items.Add(tweener);
            float total = 0f;
            foreach (var t in items) total += t.Duration;
            return total;
        }

        public void Play() { HOTween.Play(this); }

        internal override bool Step(float dt)
        {
            while (current < items.Count && !items[current].Step(dt)) { current++; dt = 0f; }
            return current < items.Count;
        }
    }
}

namespace Holoville.HOTween.Plugins
{
    /// <summary>Tweens a single axis of a Vector3 member, leaving the other axes free.</summary>
    public abstract class ABSTweenPlugin
    {
        internal readonly int axis;
        internal readonly float endValue;
        internal ABSTweenPlugin(int axis, float endValue) { this.axis = axis; this.endValue = endValue; }
    }
    /// <summary>
    /// HOTween also has PlugVector3Z, and its plug-ins can take their own ease type and relative
    /// flag; here they take only the end value, and the tween's own isRelative flag applies.
    /// </summary>
    public class PlugVector3X : ABSTweenPlugin { public PlugVector3X(float endValue) : base(0, endValue) { } }
    public class PlugVector3Y : ABSTweenPlugin { public PlugVector3Y(float endValue) : base(1, endValue) { } }
}

/// <summary>Tweens set up on an object (by the scene, as the editor would), generated when it starts;
/// each may send a message to a GameObject when it completes.</summary>
public class HOTweenComponent : MonoBehaviour
{
    [Serializable]
    public class TweenData
    {
        public Object target;
        public string propName;
        public Vector4 endValue;      // read as the member's type: float x, Vector3 xyz, Color rgba
        public bool isRelative;
        public float duration = 1f;
        public float delay;
        public EaseType easeType = EaseType.EaseOutQuad;
        public GameObject onCompleteTarget;
        public string onCompleteMessage;
    }

    public List<TweenData> tweenDatas = new List<TweenData>();
    [NonSerialized] public List<Tweener> generatedTweeners = new List<Tweener>();

    void Start()
    {
        foreach (var d in tweenDatas)
        {
            var parms = new TweenParms().Prop(d.propName, d.endValue, d.isRelative).Ease(d.easeType).Delay(d.delay);
            if (d.onCompleteTarget != null && !string.IsNullOrEmpty(d.onCompleteMessage))
            {
                var data = d;
                parms.onComplete = () => { if (data.onCompleteTarget != null) data.onCompleteTarget.SendMessage(data.onCompleteMessage, null, SendMessageOptions.DontRequireReceiver); };
            }
            generatedTweeners.Add(HOTween.To(d.target, d.duration, parms));
        }
    }
}
