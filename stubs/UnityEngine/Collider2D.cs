// Stand-in for the Unity engine API (UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D):
// collider shapes placed by their transform (position, rotation, scale), used by Physics2D for ray,
// point and trigger-overlap tests. Shape arrays are replaced, never changed in place, so Instantiate's shallow copy is safe.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Collider2D also has offset, density, sharedMaterial and bounds, and its shapes are
    /// shifted by offset; this stub has none of these.
    /// </summary>
    public class Collider2D : Behaviour
    {
        private bool m_IsTrigger;
        // Bumped each time the collider is disabled, so Physics2D ends its contacts even if it is re-enabled before the next step.
        internal int m_ContactGeneration;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public new bool enabled
        {
            get { return base.enabled; }
            set
            {
                bool disabling = base.enabled && !value;
                if (disabling) m_ContactGeneration++;
                base.enabled = value;
                if (disabling) Physics2D.ColliderDisabled(this);
            }
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent that has one.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        public bool OverlapPoint(Vector2 point) { return GetWorldShape().ContainsPoint(point); }

        internal Vector2 WorldPoint(Vector2 local) { return transform.TransformPoint(new Vector3(local.x, local.y, 0f)); }

        internal Shape2D GetWorldShape()
        {
            Shape2D s = new Shape2D();
            BuildShape(s);
            s.Finish();
            return s;
        }

        internal virtual void BuildShape(Shape2D shape) { }

        // Area and second moment of area about 'centre', for the body's rotational inertia.
        internal virtual void MassProperties(Vector2 centre, ref float area, ref float moment)
        {
            Shape2D s = GetWorldShape();
            foreach (Vector2[] poly in s.Polygons) PolygonMass(poly, centre, ref area, ref moment);
            for (int i = 0; i < s.CircleCentres.Count; i++)
            {
                float r = s.CircleRadii[i];
                float a = Mathf.PI * r * r;
                area += a;
                moment += a * (0.5f * r * r + (s.CircleCentres[i] - centre).sqrMagnitude);
            }
        }

        private static void PolygonMass(Vector2[] poly, Vector2 c, ref float area, ref float moment)
        {
            float a = 0f, j = 0f;
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2 p = poly[i] - c, q = poly[(i + 1) % poly.Length] - c;
                float cr = p.x * q.y - q.x * p.y;
                a += cr * 0.5f;
                j += cr * (p.x * p.x + p.x * q.x + q.x * q.x + p.y * p.y + p.y * q.y + q.y * q.y) / 12f;
            }
            area += System.Math.Abs(a);
            moment += System.Math.Abs(j);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override void BuildShape(Shape2D shape)
        {
            Vector2 h = m_Size * 0.5f;
            shape.Polygons.Add(new Vector2[]
            {
                WorldPoint(new Vector2(-h.x, -h.y)), WorldPoint(new Vector2(h.x, -h.y)),
                WorldPoint(new Vector2(h.x, h.y)), WorldPoint(new Vector2(-h.x, h.y))
            });
        }
    }

    public class CircleCollider2D : Collider2D
    {
        private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override void BuildShape(Shape2D shape)
        {
            Vector3 s = transform.lossyScale;
            shape.CircleCentres.Add(WorldPoint(Vector2.zero));
            shape.CircleRadii.Add(m_Radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.y)));
        }
    }

    /// <summary>
    /// Only one path is reachable through points in this stub; Unity's PolygonCollider2D also has
    /// pathCount, GetPath and SetPath for several paths.
    /// </summary>
    public class PolygonCollider2D : Collider2D
    {
        private Vector2[][] m_Paths = new Vector2[][]
        {
            new Vector2[] { new Vector2(0f, 0.5f), new Vector2(-0.4755f, 0.1545f), new Vector2(-0.2939f, -0.4045f), new Vector2(0.2939f, -0.4045f), new Vector2(0.4755f, 0.1545f) }
        };

        public Vector2[] points
        {
            get { return m_Paths.Length > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; }
            set { m_Paths = new Vector2[][] { value == null ? new Vector2[0] : (Vector2[])value.Clone() }; }
        }

        internal override void BuildShape(Shape2D shape)
        {
            foreach (Vector2[] path in m_Paths)
            {
                if (path.Length < 3) continue;
                Vector2[] w = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++) w[i] = WorldPoint(path[i]);
                shape.Polygons.Add(w);
            }
        }
    }
}
