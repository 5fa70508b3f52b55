// Stand-in for the Unity engine: Camera, renderers, materials, meshes, textures, animation and other plain components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        internal float aspect { get { return (float)pixelWidth / pixelHeight; } }
        /// <summary>
        /// When no enabled camera is tagged MainCamera, this stub falls back to the first enabled
        /// camera, where Unity returns null.
        /// </summary>
        public static Camera main
        {
            get
            {
                var all = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return all.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? all.FirstOrDefault();
            }
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var l = Quaternion.Inverse(t.rotation) * (position - t.position);
            if (Math.Abs(l.z) < 1e-6f) return Vector3.zero;
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * l.z, w = h * aspect;
            return new Vector3((l.x / w + 1f) * 0.5f * pixelWidth, (l.y / h + 1f) * 0.5f * pixelHeight, l.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool useLightProbes = true;
        Material shared, instance;
        public Material sharedMaterial { get { return shared; } set { shared = value; } }
        public Material material
        {
            get
            {
                if (shared == null || !ReferenceEquals(shared, instance))
                {
                    instance = shared == null ? new Material((Shader)null) : new Material(shared);
                    instance.name = (shared == null ? "Default-Material" : shared.name) + " (Instance)";
                    shared = instance;
                }
                return instance;
            }
            set { shared = value; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Color color = Color.white; }
    public class TrailRenderer : Renderer { public float time = 5f; }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        Dictionary<int, Vector4> values = new Dictionary<int, Vector4>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; values = new Dictionary<int, Vector4>(source.values); }
        internal override Object Dup() { var m = new Material(this); return m; }
        public void SetColor(string name, Color c) { SetVector(Shader.PropertyToID(name), c); }
        public void SetColor(int id, Color c) { SetVector(id, c); }
        public Color GetColor(int id) { return GetVector(id); }
        public void SetVector(string name, Vector4 v) { SetVector(Shader.PropertyToID(name), v); }
        public void SetVector(int id, Vector4 v) { values[id] = v; }
        public Vector4 GetVector(int id) { return values.TryGetValue(id, out var v) ? v : default(Vector4); }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        internal override Object Dup() { var m = (Mesh)base.Dup(); m.vertices = (Vector3[])vertices.Clone(); m.triangles = (int[])triangles.Clone(); return m; }
        public void CombineMeshes(CombineInstance[] combine)
        {
            var vs = new List<Vector3>();
            var ts = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                ts.AddRange(c.mesh.triangles.Select(i => i + vs.Count));
                vs.AddRange(c.mesh.vertices.Select(c.transform.MultiplyPoint3x4));
            }
            vertices = vs.ToArray();
            triangles = ts.ToArray();
        }
    }
    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }
    public class MeshFilter : Component
    {
        Mesh shared, instance;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        public Mesh mesh
        {
            get
            {
                if (shared == null || !ReferenceEquals(shared, instance))
                {
                    instance = shared == null ? new Mesh() : (Mesh)shared.Dup();
                    if (shared != null) instance.name = shared.name + " Instance";
                    shared = instance;
                }
                return instance;
            }
            set { shared = value; }
        }
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        /// <summary>
        /// Play, Clear and Simulate do nothing here, so no particles ever exist, unlike in Unity.
        /// </summary>
        public void Play() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t, bool withChildren, bool restart) { }
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float orthographicSize = 2f;
    }

    public class TextMesh : Component { public string text = ""; }

    public class LightProbes : Object { }
    public static class LightmapSettings { public static LightProbes lightProbes; }

    public struct AnimatorStateInfo
    {
        public int nameHash;
        public float normalizedTime;
    }
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        AnimatorStateInfo state;
        /// <summary>
        /// layerIndex is ignored, and normalizedTime stays at the value passed to the last Play
        /// because nothing advances it. In Unity it grows as the state plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
        public void Play(int stateNameHash, int layer, float normalizedTime) { state = new AnimatorStateInfo { nameHash = stateNameHash, normalizedTime = normalizedTime }; }
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time <= time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, s = (time - a.time) / dt, m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * m1;
        }
    }
}
