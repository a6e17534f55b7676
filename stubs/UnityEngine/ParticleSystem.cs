// Stand-in for the Unity engine API (UnityEngine.ParticleSystem): records whether it plays and emits and holds the
// module values set through main/emission/shape/collision (modules are views onto the system, as in Unity). Only a
// system whose collision module is on has particles: while it emits, each physics step gives off rateOverTime a second
// from its position, within Unity's default 25 degree cone about its forward axis (in the XY plane), moving at
// startSpeed for Unity's default 5 s lifetime. A particle that reaches a solid 2D collider is gone: it pushes the
// collider's dynamic body along its way by colliderForce over the step (at once, before the message), and OnParticleCollision(the system's GameObject) goes to the
// collider's object (and its body's). Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            private float m_Constant;

            public MinMaxCurve(float constant) { m_Constant = constant; }

            public float constant { get { return m_Constant; } set { m_Constant = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            private ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public float duration { get { return m_ParticleSystem.m_Duration; } set { m_ParticleSystem.m_Duration = value; } }
            public MinMaxCurve startSize { get { return m_ParticleSystem.m_StartSize; } }
            public float startSizeMultiplier { get { return m_ParticleSystem.m_StartSize.constant; } set { m_ParticleSystem.m_StartSize.constant = value; } }
            public MinMaxCurve startSpeed { get { return m_ParticleSystem.m_StartSpeed; } set { m_ParticleSystem.m_StartSpeed = value; } }
        }

        public struct CollisionModule
        {
            private ParticleSystem m_ParticleSystem;

            internal CollisionModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public bool enabled { get { return m_ParticleSystem.m_CollisionEnabled; } set { m_ParticleSystem.m_CollisionEnabled = value; } }
            public float colliderForce { get { return m_ParticleSystem.m_ColliderForce; } set { m_ParticleSystem.m_ColliderForce = value; } }
        }

        public struct EmissionModule
        {
            private ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public MinMaxCurve rateOverTime { get { return m_ParticleSystem.m_RateOverTime; } set { m_ParticleSystem.m_RateOverTime = value; } }
        }

        public struct ShapeModule
        {
            private ParticleSystem m_ParticleSystem;

            internal ShapeModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public Mesh mesh { get { return m_ParticleSystem.m_ShapeMesh; } set { m_ParticleSystem.m_ShapeMesh = value; } }
        }

        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private MinMaxCurve m_StartSize = new MinMaxCurve(1f);
        [SerializeField] private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        [SerializeField] private Mesh m_ShapeMesh;
        [SerializeField] private MinMaxCurve m_StartSpeed = new MinMaxCurve(5f);
        [SerializeField] private bool m_CollisionEnabled;
        [SerializeField] private float m_ColliderForce;
        private const float k_Lifetime = 5f, k_ConeAngle = 25f;
        private sealed class Particle { internal Vector2 position, velocity; internal float age; }
        private List<Particle> m_Particles = new List<Particle>();
        private float m_EmitDebt;
        private bool m_IsPlaying;
        private bool m_IsEmitting;
        private float m_Time;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public bool isPlaying { get { return m_IsPlaying; } }
        public bool isEmitting { get { return m_IsEmitting; } }
        public float time { get { return m_Time; } set { m_Time = value; } }

        // withChildren: the systems on child objects follow this one, as in Unity.
        private ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_IsPlaying = true;
                ps.m_IsEmitting = true;
            }
        }

        /// Stopping ends playback at once (particles already given off fly on); the next Play starts from time 0.
        public void Stop()
        {
            foreach (ParticleSystem ps in Targets(true))
            {
                ps.m_IsPlaying = false;
                ps.m_IsEmitting = false;
                ps.m_Time = 0f;
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem ps in Targets(withChildren)) ps.m_Particles.Clear(); }

        /// <summary>One physics step of every system with its collision module on (called by Physics2D.Simulate).</summary>
        internal static void SimulateCollisions(float dt)
        {
            foreach (ParticleSystem ps in Object.FindObjectsOfType<ParticleSystem>())
                if (ps.m_CollisionEnabled) ps.StepParticles(dt);
        }

        private void StepParticles(float dt)
        {
            if (m_IsEmitting)
            {
                m_EmitDebt += m_RateOverTime.constant * dt;
                Vector3 forward = transform.rotation * Vector3.forward;
                for (; m_EmitDebt >= 1f; m_EmitDebt -= 1f)
                {
                    Vector3 direction = Quaternion.AngleAxis(Random.Range(-k_ConeAngle, k_ConeAngle), Vector3.forward) * new Vector3(forward.x, forward.y, 0f);
                    m_Particles.Add(new Particle { position = transform.position, velocity = (Vector2)direction.normalized * m_StartSpeed.constant });
                }
            }
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                float distance = p.velocity.magnitude * dt;
                Collider2D hit = distance > 0f ? Physics2D.SolidHit(p.position, p.velocity.normalized, distance, Physics2D.AllLayers) : null;
                p.position += p.velocity * dt;
                p.age += dt;
                if (hit == null)
                {
                    if (p.age >= k_Lifetime) m_Particles.RemoveAt(i);
                    continue;
                }
                m_Particles.RemoveAt(i);
                Rigidbody2D body = hit.attachedRigidbody;
                if (body != null) body.AddForce(p.velocity.normalized * m_ColliderForce * dt, ForceMode2D.Impulse);
                Physics2D.SendTo(hit, gameObject, "OnParticleCollision", gameObject);
            }
        }
    }
}
