// Stand-in for the Unity engine: Physics queries, sphere/box colliders, triggers, Rigidbody and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// A fixed list stands in for the project's layer settings, which Unity reads from its Tags
        /// and Layers settings. A name missing from the list, or the empty name of an unused slot,
        /// gives -1 from NameToLayer.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Selectable", "Road" };
        int mask;
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        // The body's transform when the collider belongs to one, else the collider's.
        public Transform transform { get { var body = rigidbody; return body != null ? body.transform : collider?.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; !(t is null); t = t.par) { var r = t.go.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
        }
        // Distance along a unit ray to the surface grown by radius, or -1; 0 when the start already overlaps.
        internal virtual float Cast(Vector3 o, Vector3 d, float radius, out Vector3 normal) { normal = Vector3.zero; return -1f; }
        internal virtual Vector3 Closest(Vector3 p) { return transform.position; }
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Math.Abs(s.x), Mathf.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override float Cast(Vector3 o, Vector3 d, float r, out Vector3 normal)
        {
            Vector3 c = WorldCenter, oc = o - c;
            float R = WorldRadius + r, b = Vector3.Dot(oc, d), q = oc.sqrMagnitude - R * R;
            normal = Vector3.zero;
            if (q <= 0f) return r > 0f ? 0f : -1f;
            float disc = b * b - q;
            if (b > 0f || disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            normal = (o + d * t - c).normalized;
            return t;
        }
        internal override Vector3 Closest(Vector3 p)
        {
            var c = WorldCenter; var v = p - c;
            return v.magnitude <= WorldRadius ? p : c + v.normalized * WorldRadius;
        }
        internal override Bounds WorldBounds() { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override float Cast(Vector3 o, Vector3 d, float r, out Vector3 normal)
        {
            var t = transform;
            Vector3 lo = t.InverseTransformPoint(o), ld = t.InverseTransformPoint(o + d) - lo, s = t.lossyScale;
            Vector3 half = size * 0.5f;
            // Growing each half-extent by the radius sweeps a box with square corners. A sphere
            // cast near an edge or corner can therefore hit here where Unity, which sweeps a true
            // sphere, would miss.
            for (int i = 0; i < 3; i++) half[i] += s[i] == 0f ? 0f : r / Math.Abs(s[i]);
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float mn = center[i] - half[i], mx = center[i] + half[i];
                if (Math.Abs(ld[i]) < 1e-9f) { if (lo[i] < mn || lo[i] > mx) return -1f; continue; }
                float t1 = (mn - lo[i]) / ld[i], t2 = (mx - lo[i]) / ld[i], sg = -1f;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; sg = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmax < 0f) return -1f;
            if (tmin < 0f) return r > 0f ? 0f : -1f;
            var n = Vector3.zero; n[axis] = sign;
            normal = t.TransformDirection(n).normalized;
            return tmin;
        }
        internal override Vector3 Closest(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p);
            for (int i = 0; i < 3; i++) l[i] = Mathf.Clamp(l[i], center[i] - size[i] * 0.5f, center[i] + size[i] * 0.5f);
            return transform.TransformPoint(l);
        }
        internal override Bounds WorldBounds()
        {
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
    }

    internal struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public void Encapsulate(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            for (int i = 0; i < 3; i++) { mn[i] = Math.Min(mn[i], p[i]); mx[i] = Math.Max(mx[i], p[i]); }
            center = (mn + mx) * 0.5f; extents = (mx - mn) * 0.5f;
        }
        public bool Intersects(Bounds b)
        {
            Vector3 a0 = min, a1 = max, b0 = b.min, b1 = b.max;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        internal Vector3? movePos;
        internal Quaternion? moveRot;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void MovePosition(Vector3 p) { movePos = p; }
        public void MoveRotation(Quaternion r) { moveRot = r; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        static IEnumerable<T> Live<T>() where T : Component
        {
            return EngineHost.objects.Where(g => !g.dead && g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>()).ToArray();
        }
        static IEnumerable<Collider> Colliders(int mask)
        {
            return Live<Collider>().Where(c => c.enabled && (mask & 1 << c.go.layer) != 0);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var all = Cast(origin, direction, 0f, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : default(RaycastHit);
            return all.Length > 0;
        }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) { return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask); }
        /// <summary>
        /// Hits come back sorted nearest first, whereas Unity leaves the order of SphereCastAll
        /// results undefined.
        /// </summary>
        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            if (d == Vector3.zero) return hits.ToArray();
            foreach (var c in Colliders(layerMask))
            {
                float t = c.Cast(origin, d, radius, out var n);
                if (t < 0f || t > maxDistance) continue;
                // A sphere that overlaps a collider at the start gets distance 0 and point zero,
                // as in Unity. Its normal stays zero here, though, where Unity sets it opposite to
                // the sweep direction.
                var p = t == 0f && radius > 0f ? Vector3.zero : radius > 0f ? c.Closest(origin + d * t) : origin + d * t;
                hits.Add(new RaycastHit { point = p, normal = n, distance = t, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider s) return (b.Closest(s.WorldCenter) - s.WorldCenter).magnitude <= s.WorldRadius;
            if (b is SphereCollider) return Overlap(b, a);
            return a.WorldBounds().Intersects(b.WorldBounds());
        }

        /// <summary>
        /// This is far simpler than Unity's solver. Velocity and gravity are integrated with no
        /// mass, drag or sleeping, and bodies never push one another. Only static solid colliders
        /// stop a fall, and no OnCollision messages are sent.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (var rb in Live<Rigidbody>())
            {
                if (rb.movePos.HasValue) { rb.position = rb.movePos.Value; rb.movePos = null; }
                if (rb.moveRot.HasValue) { rb.rotation = rb.moveRot.Value; rb.moveRot = null; }
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                if (rb.velocity != Vector3.zero) rb.position += rb.velocity * dt;
                if (rb.angularVelocity.sqrMagnitude > 0f)
                    rb.rotation = Quaternion.AngleAxis(rb.angularVelocity.magnitude * dt * Mathf.Rad2Deg, rb.angularVelocity) * rb.rotation;
            }
            var cs = Colliders(~0).ToArray();
            // A falling body comes to rest, by the solid collider on its own object, on top of the solid
            // colliders that have no body (the ground).
            foreach (var c in cs.Where(c => !c.isTrigger && c.GetComponent<Rigidbody>() != null && !c.GetComponent<Rigidbody>().isKinematic))
                foreach (var s in cs.Where(s => !s.isTrigger && s.attachedRigidbody == null && Overlap(c, s)))
                {
                    var rb = c.GetComponent<Rigidbody>();
                    if (rb.velocity.y > 0f) break;
                    rb.position += Vector3.up * Math.Max(0f, s.WorldBounds().max.y - c.WorldBounds().min.y);
                    rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                }
            var now = new HashSet<(int, int)>();
            var enter = new List<(Collider, Collider)>();
            for (int i = 0; i < cs.Length; i++)
                for (int j = i + 1; j < cs.Length; j++)
                {
                    Collider a = cs[i], b = cs[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (ra == null && rb == null || ra == rb || !Overlap(a, b)) continue;
                    var key = a.id < b.id ? (a.id, b.id) : (b.id, a.id);
                    now.Add(key);
                    if (!touching.Contains(key)) enter.Add((a, b));
                }
            touching = now;
            // Only OnTriggerEnter is sent. A pair that stops overlapping simply drops out of
            // touching, with no OnTriggerStay or OnTriggerExit as Unity would send.
            foreach (var (a, b) in enter)
            {
                TriggerEnter(a, b);
                TriggerEnter(b, a);
            }
        }
        static void TriggerEnter(Collider self, Collider other)
        {
            if (self == null || other == null) return;
            EngineHost.Send(self.gameObject, "OnTriggerEnter", other);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) EngineHost.Send(rb.gameObject, "OnTriggerEnter", other);
        }
        internal static void Reset() { gravity = new Vector3(0f, -9.81f, 0f); touching.Clear(); }
    }
}
