// Stand-in for the Unity engine API (UnityEngine.Physics, Rigidbody, Collider, BoxCollider, MeshCollider, Ray, RaycastHit,
// ForceMode, QueryTriggerInteraction): 3D bodies moved by Physics.Simulate under gravity and added forces, and ray queries
// against enabled box and mesh colliders of active objects (origin inside a box or behind a mesh face: no hit, as in Unity).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
    }

    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private int m_TriangleIndex;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance, int triangleIndex)
        {
            m_Collider = collider; m_Point = point; m_Normal = normal; m_Distance = distance; m_TriangleIndex = triangleIndex;
        }

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public int triangleIndex { get { return m_TriangleIndex; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        /// <summary>The hit body's transform if the collider has one, else the collider's (as in Unity).</summary>
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                if (m_Collider != null) return m_Collider.transform;
                return null;
            }
        }
    }

    public class Collider : Component
    {
        private bool m_Enabled = true;
        private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Bounds b = new Bounds(transform.position, Vector3.zero);
                bool first = true;
                foreach (Vector3 p in WorldCorners())
                {
                    if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                    else b.Encapsulate(p);
                }
                return b;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return RaycastShape(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        internal virtual IEnumerable<Vector3> WorldCorners() { yield break; }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Center;
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override IEnumerable<Vector3> WorldCorners()
        {
            Vector3 h = m_Size * 0.5f;
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z);
                yield return transform.TransformPoint(m_Center + c);
            }
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // Slab test in the box's local space; the ray parameter is the same in both spaces.
            Vector3 o = transform.InverseTransformPoint(origin) - m_Center;
            Vector3 d = transform.InverseTransformPoint(origin + dir) - m_Center - o;
            Vector3 h = m_Size * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -h[i] || o[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            // A ray starting inside (or a box behind the origin) is not hit.
            if (axis < 0 || tMin < 0f || tMin > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            Vector3 scale = transform.lossyScale;
            Vector3 worldNormal = transform.rotation * new Vector3(n.x / NonZero(scale.x), n.y / NonZero(scale.y), n.z / NonZero(scale.z));
            hit = new RaycastHit(this, origin + dir * tMin, worldNormal.normalized, tMin, -1);
            return true;
        }

        private static float NonZero(float f) { return f == 0f ? 1e-6f : f; }
    }

    public class MeshCollider : Collider
    {
        private Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        internal override IEnumerable<Vector3> WorldCorners()
        {
            if (m_SharedMesh == null) yield break;
            foreach (Vector3 v in m_SharedMesh.vertices) yield return transform.TransformPoint(v);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (m_SharedMesh == null) return false;
            Vector3[] verts = m_SharedMesh.vertices;
            int[] tris = m_SharedMesh.triangles;
            if (verts == null || tris == null) return false;
            Vector3[] world = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++) world[i] = transform.TransformPoint(verts[i]);
            float best = float.PositiveInfinity;
            int bestTri = -1;
            Vector3 bestNormal = Vector3.zero;
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                Vector3 a = world[tris[t]], b = world[tris[t + 1]], c = world[tris[t + 2]];
                Vector3 e1 = b - a, e2 = c - a;
                // Unity's front face is clockwise seen from the front: its normal is Cross(b - a, c - a).
                Vector3 faceNormal = Vector3.Cross(e1, e2);
                if (!Physics.queriesHitBackfaces && Vector3.Dot(faceNormal, dir) >= 0f) continue;
                Vector3 p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                if (System.Math.Abs(det) < 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(dir, q) * inv;
                if (v < 0f || u + v > 1f) continue;
                float dist = Vector3.Dot(e2, q) * inv;
                if (dist < 0f || dist > maxDistance || dist >= best) continue;
                best = dist;
                bestTri = t / 3;
                bestNormal = faceNormal.normalized;
                if (Vector3.Dot(bestNormal, dir) > 0f) bestNormal = -bestNormal;
            }
            if (bestTri < 0) return false;
            hit = new RaycastHit(this, origin + dir * best, bestNormal, best, bestTri);
            return true;
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private float m_Mass = 1f;
        private float m_Drag;
        private float m_AngularDrag = 0.05f;
        private float m_MaxAngularVelocity = 7f;
        private bool m_UseGravity = true;
        private bool m_IsKinematic;
        private bool m_Sleeping;
        // Velocity changes and accelerations added since the last step (PhysX applies added forces at the next step).
        private Vector3 m_PendingVelocityChange;
        private Vector3 m_PendingAcceleration;
        private bool m_HasMovePosition;
        private Vector3 m_MovePosition;
        private bool m_HasMoveRotation;
        private Quaternion m_MoveRotation;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; if (value != Vector3.zero) m_Sleeping = false; } }
        /// <summary>Radians per second (world axis).</summary>
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; if (value != Vector3.zero) m_Sleeping = false; } }
        public float mass { get { return m_Mass; } set { m_Mass = System.Math.Max(1e-7f, value); } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_PendingAcceleration += force / m_Mass; break;
                case ForceMode.Acceleration: m_PendingAcceleration += force; break;
                case ForceMode.Impulse: m_PendingVelocityChange += force / m_Mass; break;
                default: m_PendingVelocityChange += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

        public void MovePosition(Vector3 position) { m_HasMovePosition = true; m_MovePosition = position; }
        public void MoveRotation(Quaternion rot) { m_HasMoveRotation = true; m_MoveRotation = rot; }

        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() { return m_Sleeping; }

        /// <summary>One fixed step of this body (called by Physics.Simulate).</summary>
        internal void Step(float dt)
        {
            if (m_HasMovePosition) { transform.position = m_MovePosition; m_HasMovePosition = false; }
            else if (!m_IsKinematic && !m_Sleeping)
            {
                m_Velocity += m_PendingVelocityChange + ((m_UseGravity ? Physics.gravity : Vector3.zero) + m_PendingAcceleration) * dt;
                m_Velocity *= 1f / (1f + dt * m_Drag);
                if (m_Velocity != Vector3.zero) transform.position = transform.position + m_Velocity * dt;
            }
            if (m_HasMoveRotation) { transform.rotation = m_MoveRotation; m_HasMoveRotation = false; }
            else if (!m_IsKinematic && !m_Sleeping)
            {
                m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
                if (m_AngularVelocity.magnitude > m_MaxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * m_MaxAngularVelocity;
                float angle = m_AngularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, m_AngularVelocity) * transform.rotation;
            }
            m_PendingVelocityChange = Vector3.zero;
            m_PendingAcceleration = Vector3.zero;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        private static bool s_QueriesHitTriggers = true;
        private static bool s_QueriesHitBackfaces;

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }
        public static bool queriesHitTriggers { get { return s_QueriesHitTriggers; } set { s_QueriesHitTriggers = value; } }
        public static bool queriesHitBackfaces { get { return s_QueriesHitBackfaces; } set { s_QueriesHitBackfaces = value; } }

        /// <summary>Back to Unity's defaults (for a fresh engine).</summary>
        internal static void ResetState()
        {
            s_Gravity = new Vector3(0f, -9.81f, 0f);
            s_QueriesHitTriggers = true;
            s_QueriesHitBackfaces = false;
        }

        public static bool Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) body.Step(step);
            return true;
        }

        private static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            bool hitTriggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && s_QueriesHitTriggers);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                RaycastHit hit;
                if (c.RaycastShape(origin, dir, maxDistance, out hit)) hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }
    }
}
