// Stand-in for the Unity engine's camera, colliders, raycasts and renderers (placeholder art: nothing is drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float Focal => (Screen.height / 2f) / (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(Screen.width / 2f + local.x / local.z * Focal, Screen.height / 2f + local.y / local.z * Focal, local.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            var dir = new Vector3((s.x - Screen.width / 2f) / Focal, (s.y - Screen.height / 2f) / Focal, 1f);
            return new Ray(transform.position, transform.rotation * dir);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual bool Hit(Ray ray, out float distance, out Vector3 point) { distance = 0; point = default; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Hit(Ray ray, out float distance, out Vector3 point)
        {
            distance = 0; point = default;
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float half = size[i] / 2f;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -half || o[i] > half) return false;
                    continue;
                }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1); tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMax < 0) return false;
            // When the ray starts inside the box, tMin is negative, so the exit distance tMax is
            // taken and a hit is reported, whereas Unity's raycasts do not detect a collider that
            // contains the ray origin.
            float t = tMin >= 0 ? tMin : tMax;
            point = ray.origin + ray.direction * t;
            distance = Vector3.Distance(ray.origin, point);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool Hit(Ray ray, out float distance, out Vector3 point)
        {
            distance = float.PositiveInfinity; point = default;
            if (sharedMesh == null) return false;
            var v = sharedMesh.vertices.Select(transform.TransformPoint).ToList();
            var tris = sharedMesh.triangles;
            bool any = false;
            for (int i = 0; i + 2 < tris.Count; i += 3)
            {
                if (Triangle(ray, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]], out float t) && t < distance)
                {
                    distance = t; any = true;
                }
            }
            if (any) point = ray.origin + ray.direction * distance;
            return any;
        }

        static bool Triangle(Ray r, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(r.direction, e2);
            float det = Vector3.Dot(e1, p);
            // Only a near-zero determinant is rejected, so triangles are hit from both sides,
            // whereas Unity's raycasts skip mesh back faces unless Physics.queriesHitBackfaces is
            // set.
            if (Mathf.Abs(det) < 1e-9f) return false;
            Vector3 s = r.origin - a;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0 || u > 1) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(r.direction, q) / det;
            if (w < 0 || u + w > 1) return false;
            t = Vector3.Dot(e2, q) / det;
            return t >= 0;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Transform transform { get; internal set; }
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            bool found = false;
            // No layer is tested, so colliders on the Ignore Raycast layer are hit here, unlike
            // Unity's default raycast layer mask, which leaves that layer out.
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || !c.Hit(ray, out float d, out Vector3 p) || d > maxDistance) continue;
                if (!found || d < hit.distance)
                {
                    hit = new RaycastHit { point = p, transform = c.transform, collider = c, distance = d };
                    found = true;
                }
            }
            return found;
        }
    }

    public class Mesh : Object
    {
        internal List<Vector3> vertices = new List<Vector3>();
        internal List<int> triangles = new List<int>();
        internal List<Vector3> normals = new List<Vector3>();
        public void SetVertices(List<Vector3> v) => vertices = new List<Vector3>(v);
        /// <summary>
        /// The submesh argument is ignored and the list replaces all triangles, whereas Unity sets
        /// only that submesh's triangles.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = new List<int>(t);
        public void SetNormals(List<Vector3> n) => normals = new List<Vector3>(n);
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source?.name;
            if (source != null) foreach (var p in source.colors) colors[p.Key] = p.Value;
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.white;
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    }

    public class Renderer : Component
    {
        Material _material;
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial { get; set; }
        /// <summary>As in Unity, the renderer's own copy of its shared material.</summary>
        public Material material
        {
            // The copy keeps the source's name unchanged, whereas Unity appends " (Instance)" to
            // the name of a renderer's material copy.
            get => _material ??= new Material(sharedMaterial);
            set { _material = value; sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        readonly Dictionary<int, Vector3> points = new Dictionary<int, Vector3>();
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
