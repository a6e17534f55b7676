// Stand-in for the Unity engine API (UnityEngine.ParticleSystem): records whether it plays and emits and holds the
// module values set through main/emission/shape (modules are views onto the system, as in Unity). No particles
// are simulated.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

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
            public MinMaxCurve startSize { get { return m_ParticleSystem.m_StartSize; } set { m_ParticleSystem.m_StartSize = value; } }
            public float startSizeMultiplier { get { return m_ParticleSystem.m_StartSize.constant; } set { m_ParticleSystem.m_StartSize.constant = value; } }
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
        private bool m_IsPlaying;
        private bool m_IsEmitting;
        private float m_Time;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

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

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        /// With no simulated particles left alive, stopping ends playback at once; the next Play starts from time 0.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_IsPlaying = false;
                ps.m_IsEmitting = false;
                ps.m_Time = 0f;
            }
        }

        /// Removes all particles; none are simulated, so only the playback state is kept.
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
    }
}
