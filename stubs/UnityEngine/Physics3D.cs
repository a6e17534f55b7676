// Stand-in for the Unity engine API (UnityEngine.Physics, Rigidbody, Collider, BoxCollider, MeshCollider, Ray, RaycastHit,
// ForceMode): 3D bodies moved by Physics.Simulate under gravity and added forces, and ray queries against enabled box and
// mesh colliders of active objects (origin inside a box or behind a mesh face: no hit, as in Unity).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange = 2
    }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get { return m_Origin; } }
        public Vector3 direction { get { return m_Direction; } }
    }

    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, float distance)
        {
            m_Collider = collider; m_Point = point; m_Distance = distance;
        }

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public float distance { get { return m_Distance; } }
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

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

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

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return RaycastShape(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Size = Vector3.one;

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // Slab test in the box's local space; the ray parameter is the same in both spaces.
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + dir) - o;
            Vector3 h = m_Size * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -h[i] || o[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            // A ray starting inside (or a box behind the origin) is not hit.
            if (axis < 0 || tMin < 0f || tMin > maxDistance) return false;
            hit = new RaycastHit(this, origin + dir * tMin, tMin);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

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
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                Vector3 a = world[tris[t]], b = world[tris[t + 1]], c = world[tris[t + 2]];
                Vector3 e1 = b - a, e2 = c - a;
                // Unity's front face is clockwise seen from the front: its normal is Cross(b - a, c - a).
                Vector3 faceNormal = Vector3.Cross(e1, e2);
                if (Vector3.Dot(faceNormal, dir) >= 0f) continue;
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
            }
            if (bestTri < 0) return false;
            hit = new RaycastHit(this, origin + dir * best, best);
            return true;
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private bool m_UseGravity = true;
        private bool m_IsKinematic;
        // Velocity changes added since the last step (PhysX applies added forces at the next step).
        private Vector3 m_PendingVelocityChange;
        private bool m_HasMovePosition;
        private Vector3 m_MovePosition;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>Radians per second (world axis); the game only stops it, so nothing turns the body.</summary>
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        /// <summary>The game only changes the velocity directly (ForceMode.VelocityChange).</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_IsKinematic) return;
            m_PendingVelocityChange += force;
        }

        public void MovePosition(Vector3 position) { m_HasMovePosition = true; m_MovePosition = position; }

        /// <summary>One fixed step of this body (called by Physics.Simulate).</summary>
        internal void Step(float dt)
        {
            if (m_HasMovePosition) { transform.position = m_MovePosition; m_HasMovePosition = false; }
            else if (!m_IsKinematic)
            {
                m_Velocity += m_PendingVelocityChange + (m_UseGravity ? Physics.gravity : Vector3.zero) * dt;
                if (m_Velocity != Vector3.zero) transform.position = transform.position + m_Velocity * dt;
            }
            m_PendingVelocityChange = Vector3.zero;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) body.Step(step);
            return true;
        }

        /// <summary>Nearest hit among enabled colliders (triggers too, Unity's default) on the mask's layers.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir != Vector3.zero)
            {
                foreach (Collider c in Object.FindObjectsOfType<Collider>())
                {
                    if (!c.enabled) continue;
                    if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                    RaycastHit hit;
                    if (c.RaycastShape(origin, dir, maxDistance, out hit)) hits.Add(hit);
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }
    }
}
