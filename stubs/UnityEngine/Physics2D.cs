// Stand-in for the Unity engine API (UnityEngine.Physics2D): gravity, ray/line/point/circle queries against the enabled
// colliders of active objects (honouring layer masks and queriesHitTriggers), and Simulate, which steps the bodies and
// joints and raises OnTriggerEnter2D/OnTriggerStay2D/OnTriggerExit2D on both objects of each trigger contact (the exit at once
// when a collider is disabled).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static Vector2 s_Gravity = new Vector2(0f, -9.81f);
        private static bool s_QueriesHitTriggers = true;
        private static bool s_QueriesStartInColliders = true;

        public static Vector2 gravity { get { return s_Gravity; } set { s_Gravity = value; } }
        public static bool queriesHitTriggers { get { return s_QueriesHitTriggers; } set { s_QueriesHitTriggers = value; } }

        private sealed class TriggerContact
        {
            internal Collider2D a;
            internal Collider2D b;
            internal int generationA;
            internal int generationB;
        }

        private static Dictionary<long, TriggerContact> s_Contacts = new Dictionary<long, TriggerContact>();

        /// <summary>Back to Unity's defaults and no contacts (for a fresh engine).</summary>
        internal static void ResetState()
        {
            s_Gravity = new Vector2(0f, -9.81f);
            s_QueriesHitTriggers = true;
            s_QueriesStartInColliders = true;
            s_Contacts.Clear();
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
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && !s_QueriesHitTriggers) return false;
            return true;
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
                Vector2 n;
                if (c.GetWorldShape().Raycast(origin, dir, distance, s_QueriesStartInColliders, out d, out n))
                {
                    float fraction = float.IsInfinity(distance) || distance == 0f ? 0f : d / distance;
                    hits.Add(new RaycastHit2D(c, origin + dir * d, n, d, fraction));
                }
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = CastAll(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, Mathf.Infinity, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return CastAll(origin, direction, distance, layerMask).ToArray();
        }

        // ---- overlap queries ----
        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, DefaultRaycastLayers); }
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in WorldColliders()) if (QueryAccepts(c, layerMask) && c.OverlapPoint(point)) return c;
            return null;
        }

        // ---- simulation ----
        /// <summary>One fixed step: bodies move, joints hold, then trigger contacts begin, stay or end.</summary>
        public static bool Simulate(float step)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>()) body.Step(step);
            foreach (Joint2D joint in Object.FindObjectsOfType<Joint2D>()) joint.Enforce();
            UpdateTriggers();
            return true;
        }

        /// <summary>A collider being disabled ends its trigger contacts at once, with OnTriggerExit2D (Unity's callbacksOnDisable).</summary>
        internal static void ColliderDisabled(Collider2D collider)
        {
            List<long> ended = new List<long>();
            foreach (KeyValuePair<long, TriggerContact> kv in s_Contacts)
                if (ReferenceEquals(kv.Value.a, collider) || ReferenceEquals(kv.Value.b, collider)) ended.Add(kv.Key);
            foreach (long key in ended)
            {
                TriggerContact c = s_Contacts[key];
                s_Contacts.Remove(key);
                Send(c, "OnTriggerExit2D");
            }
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
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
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
            SendTo(c.a, c.b, message);
            SendTo(c.b, c.a, message);
        }

        // The collider's own object is told, and the object of the body it belongs to if that is another one.
        private static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (self == null || other == null) return;
            GameObject go = self.gameObject;
            if (go != null) go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != go && self != null && other != null)
            {
                body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
