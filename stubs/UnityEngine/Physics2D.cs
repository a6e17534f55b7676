// Stand-in for the Unity engine API (UnityEngine.Physics2D): gravity, ray/line/point/circle queries against the enabled
// colliders of active objects (honouring layer masks; triggers are hit, Unity's default), and Simulate, which reports the trigger
// overlaps the step starts with, steps the bodies and joints, stops dynamic bodies at the other solid colliders (pushed out along the contact normal, the velocity into the
// contact lost, Unity's default friction of 0.4 against the sliding and the spin, no bounce; bodies held by one joint, and layers set to ignore each other,
// pass through each other), raises
// OnCollisionEnter2D/Stay2D/Exit2D and OnTriggerEnter2D/Stay2D/Exit2D on both objects of each contact (the exit at once
// when a collider is disabled; no Stay while every body of the pair sleeps), then moves the particles of the
// ParticleSystems whose collision module is on.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;


        public static readonly Vector2 gravity = new Vector2(0f, -9.81f);

        private sealed class TriggerContact
        {
            internal Collider2D a;
            internal Collider2D b;
            internal int generationA;
            internal int generationB;
            internal Vector2 relativeVelocity;
        }

        private const float k_ContactOffset = 0.01f;
        private const float k_Friction = 0.4f;

        private static Dictionary<long, TriggerContact> s_Contacts = new Dictionary<long, TriggerContact>();
        private static Dictionary<long, TriggerContact> s_Collisions = new Dictionary<long, TriggerContact>();
        // The solid colliders and their shapes after the last step's contacts, for the particles.
        private static List<Collider2D> s_Solids = new List<Collider2D>();
        private static List<Shape2D> s_SolidShapes = new List<Shape2D>();
        // The layer collision matrix (project settings): pairs of layers that neither touch nor tell each other.
        private static readonly bool[,] s_IgnoredLayers = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            s_IgnoredLayers[layer1, layer2] = ignore;
            s_IgnoredLayers[layer2, layer1] = ignore;
        }

        private static bool LayersIgnored(Collider2D a, Collider2D b) { return s_IgnoredLayers[a.gameObject.layer, b.gameObject.layer]; }

        /// <summary>No contacts (for a fresh engine).</summary>
        internal static void ResetState()
        {
            s_Contacts.Clear();
            s_Collisions.Clear();
            s_Solids.Clear();
            s_SolidShapes.Clear();
            System.Array.Clear(s_IgnoredLayers, 0, s_IgnoredLayers.Length);
        }

        // ---- colliders in the world ----
        private static bool InWorld(Collider2D c)
        {
            if (c == null || !c.isActiveAndEnabled) return false;
            Rigidbody2D body = c.attachedRigidbody;
            return body == null || body.simulated;
        }

        private static List<Collider2D> WorldColliders()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>()) if (InWorld(c)) list.Add(c);
            return list;
        }

        private static bool QueryAccepts(Collider2D c, int layerMask)
        {
            return (layerMask & (1 << c.gameObject.layer)) != 0;
        }

        // ---- ray queries ----
        private static List<RaycastHit2D> CastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            if (distance < 0f) distance = 0f;
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in WorldColliders())
            {
                if (!QueryAccepts(c, layerMask)) continue;
                float d;
                if (c.GetWorldShape().Raycast(origin, dir, distance, out d))
                {
                    hits.Add(new RaycastHit2D(c, origin + dir * d, d));
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = CastAll(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        // ---- overlap queries ----
        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in WorldColliders()) if (QueryAccepts(c, layerMask) && c.OverlapPoint(point)) return c;
            return null;
        }

        // ---- simulation ----
        /// <summary>One fixed step: trigger contacts begin, stay or end, bodies move, joints hold, bodies stop at colliders,
        /// then particles move.</summary>
        public static bool Simulate(float step)
        {
            // As in Box2D, overlaps found at the start of the step are reported before the bodies move and collide.
            UpdateTriggers();
            Rigidbody2D[] bodies = Object.FindObjectsOfType<Rigidbody2D>();
            foreach (Rigidbody2D body in bodies) body.Step(step);
            foreach (Joint2D joint in Object.FindObjectsOfType<Joint2D>()) joint.Enforce();
            UpdateCollisions();
            foreach (Rigidbody2D body in bodies) body.UpdateSleep(step);
            ParticleSystem.SimulateCollisions(step);
            return true;
        }

        /// <summary>A collider being disabled ends its contacts at once, with OnTriggerExit2D or OnCollisionExit2D (Unity's callbacksOnDisable).</summary>
        internal static void ColliderDisabled(Collider2D collider)
        {
            foreach (Dictionary<long, TriggerContact> contacts in new[] { s_Contacts, s_Collisions })
            {
                List<long> ended = new List<long>();
                foreach (KeyValuePair<long, TriggerContact> kv in contacts)
                    if (ReferenceEquals(kv.Value.a, collider) || ReferenceEquals(kv.Value.b, collider)) ended.Add(kv.Key);
                foreach (long key in ended)
                {
                    TriggerContact c = contacts[key];
                    contacts.Remove(key);
                    if (contacts == s_Contacts) Send(c, "OnTriggerExit2D");
                    else SendCollision(c, "OnCollisionExit2D");
                }
            }
        }

        private static bool IsDynamic(Rigidbody2D body) { return body != null && body.bodyType == RigidbodyType2D.Dynamic; }

        private static bool Joined(Rigidbody2D a, Rigidbody2D b)
        {
            if (a == null || b == null) return false;
            foreach (Joint2D joint in Object.FindObjectsOfType<Joint2D>())
            {
                if (!joint.isActiveAndEnabled) continue;
                Rigidbody2D own = joint.attachedRigidbody, other = joint.connectedBody;
                if ((own == a && other == b) || (own == b && other == a)) return true;
            }
            return false;
        }

        private static void UpdateCollisions()
        {
            List<Collider2D> colliders = new List<Collider2D>();
            foreach (Collider2D c in WorldColliders()) if (!c.isTrigger) colliders.Add(c);
            int n = colliders.Count;
            List<Shape2D> shapes = new List<Shape2D>();
            Rigidbody2D[] bodies = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                shapes.Add(colliders[i].GetWorldShape());
                bodies[i] = colliders[i].attachedRigidbody;
            }

            Dictionary<long, TriggerContact> current = new Dictionary<long, TriggerContact>();
            List<TriggerContact> entered = new List<TriggerContact>();
            List<TriggerContact> stayed = new List<TriggerContact>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    Rigidbody2D ba = bodies[i], bb = bodies[j];
                    bool aDyn = IsDynamic(ba), bDyn = IsDynamic(bb);
                    if (!aDyn && !bDyn) continue;
                    if ((ba != null && ba == bb) || LayersIgnored(colliders[i], colliders[j])) continue;
                    Vector2 normal, point;
                    float depth;
                    if (!Shape2D.Penetration(shapes[i], shapes[j], k_ContactOffset, out normal, out depth, out point)) continue;
                    if (Joined(ba, bb)) continue;

                    // A pair with no awake body stays as it is: it is only kept as a contact.
                    bool awake = (ba != null && ba.IsAwake()) || (bb != null && bb.IsAwake());
                    Vector2 va = ba != null ? ba.velocity : Vector2.zero, vb = bb != null ? bb.velocity : Vector2.zero;
                    Vector2 relative = va - vb;
                    float vn = Vector2.Dot(relative, normal);
                    float ia = aDyn ? 1f / ba.mass : 0f, ib = bDyn ? 1f / bb.mass : 0f;
                    if (awake && depth > 0f)
                    {
                        if (aDyn) { ba.position += normal * (depth * ia / (ia + ib)); Reshape(colliders, shapes, ba); }
                        if (bDyn) { bb.position -= normal * (depth * ib / (ia + ib)); Reshape(colliders, shapes, bb); }
                    }
                    if (awake && vn < 0f)
                    {
                        // The velocity into the contact is lost; friction takes up to 0.4 of that off the sliding.
                        float impulse = -vn / (ia + ib);
                        Vector2 slide = relative - normal * vn;
                        float slideImpulse = System.Math.Min(slide.magnitude / (ia + ib), k_Friction * impulse);
                        Vector2 change = normal * impulse - (slide.magnitude > 1e-6f ? slide.normalized * slideImpulse : Vector2.zero);
                        if (aDyn) ba.velocity = va + change * ia;
                        if (bDyn) bb.velocity = vb - change * ib;
                        // Friction at the contact point takes spin off too, as much as 0.4 of the impulse at the point's arm.
                        if (aDyn) ba.angularVelocity = SpinLeft(ba, point, k_Friction * impulse);
                        if (bDyn) bb.angularVelocity = SpinLeft(bb, point, k_Friction * impulse);
                    }

                    Collider2D a = colliders[i], b = colliders[j];
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider2D t = a; a = b; b = t; relative = -relative; }
                    long key = ((long)a.GetInstanceID() << 32) ^ (uint)b.GetInstanceID();
                    TriggerContact old;
                    if (s_Collisions.TryGetValue(key, out old) && old.generationA == a.m_ContactGeneration && old.generationB == b.m_ContactGeneration)
                    {
                        current[key] = old;
                        old.relativeVelocity = relative;
                        if (awake) stayed.Add(old);
                    }
                    else
                    {
                        // An awake body touching a sleeping one wakes it.
                        if (awake && ba != null) ba.WakeUp();
                        if (awake && bb != null) bb.WakeUp();
                        TriggerContact c = new TriggerContact { a = a, b = b, generationA = a.m_ContactGeneration, generationB = b.m_ContactGeneration, relativeVelocity = relative };
                        current[key] = c;
                        entered.Add(c);
                    }
                }
            }
            List<TriggerContact> exited = new List<TriggerContact>();
            foreach (KeyValuePair<long, TriggerContact> kv in s_Collisions)
            {
                TriggerContact now;
                if (!current.TryGetValue(kv.Key, out now) || now != kv.Value) exited.Add(kv.Value);
            }
            s_Collisions = current;
            s_Solids = colliders;
            s_SolidShapes = shapes;

            foreach (TriggerContact c in exited) SendCollision(c, "OnCollisionExit2D");
            foreach (TriggerContact c in entered) SendCollision(c, "OnCollisionEnter2D");
            foreach (TriggerContact c in stayed) SendCollision(c, "OnCollisionStay2D");
        }

        // A body's spin (degrees per second) after a friction impulse at a contact point, never past a stop.
        private static float SpinLeft(Rigidbody2D body, Vector2 point, float frictionImpulse)
        {
            float inertia = body.inertia, spin = body.angularVelocity;
            if (inertia <= 0f) return spin;
            float loss = frictionImpulse * (point - body.position).magnitude / inertia * Mathf.Rad2Deg;
            return Mathf.Abs(spin) <= loss ? 0f : spin - (spin > 0f ? loss : -loss);
        }

        // The shapes of a body's colliders after it was pushed.
        private static void Reshape(List<Collider2D> colliders, List<Shape2D> shapes, Rigidbody2D body)
        {
            for (int k = 0; k < colliders.Count; k++) if (colliders[k].attachedRigidbody == body) shapes[k] = colliders[k].GetWorldShape();
        }

        /// <summary>The first solid collider (as of the last step) that the segment from 'from' along 'direction' (unit
        /// length) for 'distance' reaches, for particle collisions.</summary>
        internal static Collider2D SolidHit(Vector2 from, Vector2 direction, float distance, int layerMask)
        {
            Collider2D hit = null;
            float best = float.PositiveInfinity;
            for (int i = 0; i < s_Solids.Count; i++)
            {
                Collider2D c = s_Solids[i];
                if (c == null || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                if (s_SolidShapes[i].Raycast(from, direction, distance, out d) && d < best) { best = d; hit = c; }
            }
            return hit;
        }

        private static bool MovesInWorld(Rigidbody2D body) { return body != null && body.bodyType != RigidbodyType2D.Static; }

        private static void UpdateTriggers()
        {
            List<Collider2D> colliders = WorldColliders();
            int n = colliders.Count;
            Shape2D[] shapes = new Shape2D[n];
            Rigidbody2D[] bodies = new Rigidbody2D[n];
            for (int i = 0; i < n; i++)
            {
                shapes[i] = colliders[i].GetWorldShape();
                bodies[i] = colliders[i].attachedRigidbody;
            }

            Dictionary<long, TriggerContact> current = new Dictionary<long, TriggerContact>();
            List<TriggerContact> entered = new List<TriggerContact>();
            List<TriggerContact> stayed = new List<TriggerContact>();
            List<TriggerContact> exited = new List<TriggerContact>();
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!MovesInWorld(bodies[i]) && !MovesInWorld(bodies[j])) continue;
                    if ((bodies[i] != null && bodies[i] == bodies[j]) || LayersIgnored(a, b)) continue;
                    if (!Shape2D.Overlap(shapes[i], shapes[j])) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider2D t = a; a = b; b = t; }
                    long key = ((long)a.GetInstanceID() << 32) ^ (uint)b.GetInstanceID();
                    TriggerContact old;
                    if (s_Contacts.TryGetValue(key, out old) && old.generationA == a.m_ContactGeneration && old.generationB == b.m_ContactGeneration)
                    {
                        current[key] = old;
                        stayed.Add(old);
                    }
                    else
                    {
                        TriggerContact c = new TriggerContact { a = a, b = b, generationA = a.m_ContactGeneration, generationB = b.m_ContactGeneration };
                        current[key] = c;
                        entered.Add(c);
                    }
                }
            }
            foreach (KeyValuePair<long, TriggerContact> kv in s_Contacts)
            {
                TriggerContact now;
                if (!current.TryGetValue(kv.Key, out now) || now != kv.Value) exited.Add(kv.Value);
            }
            s_Contacts = current;

            foreach (TriggerContact c in exited) Send(c, "OnTriggerExit2D");
            foreach (TriggerContact c in entered) Send(c, "OnTriggerEnter2D");
            foreach (TriggerContact c in stayed) Send(c, "OnTriggerStay2D");
        }

        private static void Send(TriggerContact c, string message)
        {
            SendTo(c.a, c.b, message, c.b);
            SendTo(c.b, c.a, message, c.a);
        }

        // Each side is told of the other collider, with the relative velocity from before the contact seen from its side.
        private static void SendCollision(TriggerContact c, string message)
        {
            SendTo(c.a, c.b, message, new Collision2D(c.b, c.relativeVelocity));
            SendTo(c.b, c.a, message, new Collision2D(c.a, -c.relativeVelocity));
        }

        // The collider's own object is told, and the object of the body it belongs to if that is another one.
        internal static void SendTo(Collider2D self, Object other, string message, object argument)
        {
            if (self == null || other == null) return;
            GameObject go = self.gameObject;
            if (go != null) go.SendMessage(message, argument);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != go && self != null && other != null)
            {
                body.gameObject.SendMessage(message, argument);
            }
        }
    }
}
