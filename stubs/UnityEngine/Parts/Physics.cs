// Stand-in for Unity's physics (UnityEngine): colliders and bodies hold their values (no simulation); raycasts test the enabled colliders' shapes,
// and each frame's physics step sends the trigger messages of the shapes that touch.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // The shape's box in local space (none for a bare Collider), and the point of the shape nearest to a world point.
        internal virtual Bounds? LocalBounds => null;
        internal virtual Vector3 Nearest(Vector3 p)
        {
            var b = LocalBounds.Value;
            return transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.Max(b.min, Vector3.Min(b.max, transform.worldToLocalMatrix.MultiplyPoint3x4(p))));
        }
        // The body it moves with: a Rigidbody on its object or a parent.
        internal Rigidbody Body => GetComponentInParent<Rigidbody>();

        // Local-space ray test against this collider's shape; t is the distance along the world ray.
        internal virtual bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 localNormal) { t = 0f; localNormal = Vector3.zero; return false; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var w2l = transform.worldToLocalMatrix;
            var o = w2l.MultiplyPoint3x4(ray.origin);
            var d = w2l.MultiplyPoint3x4(ray.origin + ray.direction) - o;
            if (!LocalHit(o, d, out float t, out var n) || t < 0f || t > maxDistance) return false;
            // Normals go to world space by the transposed inverse matrix.
            var wn = new Vector3(w2l.m00 * n.x + w2l.m10 * n.y + w2l.m20 * n.z, w2l.m01 * n.x + w2l.m11 * n.y + w2l.m21 * n.z, w2l.m02 * n.x + w2l.m12 * n.y + w2l.m22 * n.z);
            hitInfo = new RaycastHit { m_Collider = this, point = ray.GetPoint(t), distance = t, normal = wn.normalized };
            return true;
        }

        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) { t = 0f; return false; } continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                var n = Vector3.zero; n[i] = t1 < t2 ? -1f : 1f;
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; normal = n; }
                tmax = Mathf.Min(tmax, t2);
            }
            t = tmin >= 0f ? tmin : tmax;
            if (tmin < 0f) normal = -normal;
            return tmin <= tmax && tmax >= 0f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds? LocalBounds => new Bounds(center, size);
        internal override bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 n) => Slab(o, d, center - size * 0.5f, center + size * 0.5f, out t, out n);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds? LocalBounds => new Bounds(center, Vector3.one * radius * 2f);
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal override Vector3 Nearest(Vector3 p) => WorldCenter + Vector3.ClampMagnitude(p - WorldCenter, WorldRadius);
        internal override bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            var oc = o - center;
            float a = Vector3.Dot(d, d), b = 2f * Vector3.Dot(oc, d), c = Vector3.Dot(oc, oc) - radius * radius, disc = b * b - 4f * a * c;
            t = 0f; n = Vector3.zero;
            if (disc < 0f || a < 1e-12f) return false;
            float s = Mathf.Sqrt(disc), t1 = (-b - s) / (2f * a), t2 = (-b + s) / (2f * a);
            t = t1 >= 0f ? t1 : t2;
            n = (o + d * t - center).normalized;
            return t >= 0f;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds? LocalBounds
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertices.Length == 0) return null;
                var b = new Bounds(sharedMesh.vertices[0], Vector3.zero);
                foreach (var v in sharedMesh.vertices) b.Encapsulate(v);
                return b;
            }
        }
        internal override bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = Vector3.zero;
            if (sharedMesh == null) return false;
            var v = sharedMesh.vertices;
            var tri = sharedMesh.triangles;
            // Back faces count as hits here, but Unity's queries miss the back faces of mesh
            // colliders unless Physics.queriesHitBackfaces is set.
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                // Möller-Trumbore, both faces.
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-12f) continue;
                var s = o - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                var q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) / det;
                if (w < 0f || u + w > 1f) continue;
                float hit = Vector3.Dot(e2, q) / det;
                if (hit >= 0f && hit < t) { t = hit; n = Vector3.Cross(e1, e2).normalized; if (Vector3.Dot(n, d) > 0f) n = -n; }
            }
            return !float.IsPositiveInfinity(t);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        static Vector3 Delta(Vector3 f, ForceMode mode, float mass) =>
            mode == ForceMode.Force ? f / mass * Time.fixedDeltaTime : mode == ForceMode.Acceleration ? f * Time.fixedDeltaTime : mode == ForceMode.Impulse ? f / mass : f;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Delta(force, mode, mass); }
        /// <summary>
        /// Torque is divided by mass here, unlike Unity, which turns it through the body's inertia
        /// tensor; as in Unity, Acceleration and VelocityChange leave mass out.
        /// </summary>
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Delta(new Vector3(x, y, z), mode, mass); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        // The nearest hit among the enabled colliders of active objects on the masked layers.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out var h, maxDistance) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
            }
            return found;
        }

        // The physics step's contacts, as Unity sends them: a pair of enabled shapes that touch, one a trigger and one moving with a
        // Rigidbody (not both with the same one), gets OnTriggerEnter once, OnTriggerStay each step and OnTriggerExit when apart, on both
        // sides (each collider's object and its body's object), with the other collider as the argument.
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static Physics() { EngineStandIn.Resetting += touching.Clear; }
        internal static void Step()
        {
            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.LocalBounds != null).Select(c => (c, body: c.Body)).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var (a, ab) = colliders[i];
                    var (b, bb) = colliders[j];
                    if (!a || !b || !(a.isTrigger || b.isTrigger) || (ab == null && bb == null) || ab == bb || !Touch(a, b)) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(pair);
                    Send(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
                }
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
                if (pair.Item1 && pair.Item2 && pair.Item1.enabled && pair.Item2.enabled && pair.Item1.gameObject.activeInHierarchy && pair.Item2.gameObject.activeInHierarchy)
                    Send(pair, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send((Collider, Collider) pair, string message)
        {
            foreach (var (self, other) in new[] { pair, (pair.Item2, pair.Item1) })
            {
                if (!self || !other) return;
                var body = self.Body;
                self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                if (body && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Spheres by their nearest points, other shapes by their world boxes.
        static bool Touch(Collider a, Collider b)
        {
            if (b is SphereCollider) { var t = a; a = b; b = t; }
            if (a is SphereCollider s) { var c = s.WorldCenter; return (b.Nearest(c) - c).sqrMagnitude <= s.WorldRadius * s.WorldRadius; }
            // Boxes and meshes are compared by the axis-aligned boxes around their world corners,
            // so a turned box, or the empty parts of a mesh's box, touches sooner than Unity's
            // exact shapes would.
            Bounds wa = WorldBounds(a), wb = WorldBounds(b);
            return wa.min.x <= wb.max.x && wb.min.x <= wa.max.x && wa.min.y <= wb.max.y && wb.min.y <= wa.max.y && wa.min.z <= wb.max.z && wb.min.z <= wa.max.z;
        }

        static Bounds WorldBounds(Collider c)
        {
            var b = c.LocalBounds.Value;
            var m = c.transform.localToWorldMatrix;
            var w = new Bounds(m.MultiplyPoint3x4(b.min), Vector3.zero);
            for (int k = 1; k < 8; k++)
                w.Encapsulate(m.MultiplyPoint3x4(new Vector3((k & 1) != 0 ? b.max.x : b.min.x, (k & 2) != 0 ? b.max.y : b.min.y, (k & 4) != 0 ? b.max.z : b.min.z)));
            return w;
        }
    }

    // ---- 2D ----
    public class PhysicsMaterial2D : Object { }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;
        internal virtual bool ContainsLocal(Vector2 p) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool ContainsLocal(Vector2 p) => Mathf.Abs(p.x - offset.x) <= size.x * 0.5f && Mathf.Abs(p.y - offset.y) <= size.y * 0.5f;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity, mass = 1f;
        public bool isKinematic;
        /// <summary>
        /// Torque is divided by mass rather than by the rotational inertia Unity uses, and the
        /// result is then turned into degrees per second, the unit Unity's angularVelocity uses.
        /// </summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { if (!isKinematic) angularVelocity += torque / mass * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f) * Mathf.Rad2Deg; }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic) return;
            Vector2 f = transform.TransformDirection(relativeForce);
            velocity += f / mass * (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f);
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
    }
    public class HingeJoint2D : Joint2D
    {
        public bool useMotor;
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        public Vector2 point { get; set; }
        public float distance { get; set; }
        public Collider2D collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
    }

    // Only built by a physics step, which the stand-in does not run.
    public class Collision2D
    {
        public Rigidbody2D rigidbody { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : null;
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
    }

    public static class Physics2D
    {
        static readonly HashSet<int> ignored = new HashSet<int>();
        static Physics2D() { EngineStandIn.Resetting += ignored.Clear; }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            // The pair is only recorded: nothing in this stub reads it, whereas Unity stops
            // contacts between bodies on those two layers.
            int key = Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2);
            if (ignore) ignored.Add(key); else ignored.Remove(key);
        }
        // The nearest enabled 2D collider whose shape the 3D ray crosses in its own plane.
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers)
        {
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var t = c.transform;
                var n = t.forward;
                float den = Vector3.Dot(ray.direction, n);
                if (Mathf.Abs(den) < 1e-9f) continue;
                float d = Vector3.Dot(t.position - ray.origin, n) / den;
                if (d < 0f || d > distance || d >= best.distance) continue;
                var p = ray.GetPoint(d);
                if (c.ContainsLocal(t.InverseTransformPoint(p))) best = new RaycastHit2D { m_Collider = c, point = p, distance = d };
            }
            if (best.m_Collider == null) best.distance = 0f;
            return best;
        }
    }
}
