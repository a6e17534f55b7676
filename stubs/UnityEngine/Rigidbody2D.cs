// Stand-in for the Unity engine API (UnityEngine.Rigidbody2D): a 2D body moved by Physics2D.Simulate by its velocity under
// Physics2D.gravity * gravityScale and the forces added to it (semi-implicit Euler, Box2D-style drag and sleeping;
// sleepMode StartAsleep, as a scene sets it, puts the body to sleep at once). Physics2D stops it at other colliders.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        // Box2D/Unity defaults for going to sleep.
        internal const float k_LinearSleepTolerance = 0.01f;
        internal const float k_AngularSleepTolerance = 2f;
        internal const float k_TimeToSleep = 0.5f;

        private Vector2 m_Velocity;
        private float m_AngularVelocity;
        private float m_Mass = 1f;
        private float m_GravityScale = 1f;
        private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        private RigidbodyConstraints2D m_Constraints = RigidbodyConstraints2D.None;
        private float m_Drag;
        /// <summary>
        /// Angular drag has no public property here, unlike Unity's Rigidbody2D, so it stays at
        /// this default.
        /// </summary>
        private float m_AngularDrag = 0.05f;
        private bool m_Simulated = true;
        private Vector2 m_Force;
        private float m_Torque;
        private bool m_Sleeping;
        private float m_SleepTime;
        private bool m_HasMovePosition;
        private Vector2 m_MovePosition;

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set
            {
                if (m_BodyType == RigidbodyType2D.Static) return;
                if (value.sqrMagnitude > 0f) WakeUp();
                m_Velocity = value;
            }
        }

        /// <summary>Degrees per second about z.</summary>
        public float angularVelocity
        {
            get { return m_AngularVelocity; }
            set
            {
                if (m_BodyType == RigidbodyType2D.Static) return;
                if (value != 0f) WakeUp();
                m_AngularVelocity = value;
            }
        }

        private RigidbodySleepMode2D m_SleepMode = RigidbodySleepMode2D.StartAwake;

        public RigidbodySleepMode2D sleepMode
        {
            get { return m_SleepMode; }
            set { m_SleepMode = value; if (value == RigidbodySleepMode2D.StartAsleep) Sleep(); }
        }

        public float mass { get { return m_Mass; } set { m_Mass = System.Math.Max(0.0001f, value); } }
        /// <summary>
        /// gravityScale can only be read here, while Unity's Rigidbody2D also lets it be set, so
        /// every body falls with the full Physics2D.gravity.
        /// </summary>
        public float gravityScale { get { return m_GravityScale; } }
        public float drag { get { return m_Drag; } set { m_Drag = System.Math.Max(0f, value); } }
        public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }

        public RigidbodyType2D bodyType
        {
            get { return m_BodyType; }
            set
            {
                if (m_BodyType == value) return;
                m_BodyType = value;
                if (value == RigidbodyType2D.Static) { m_Velocity = Vector2.zero; m_AngularVelocity = 0f; }
                WakeUp();
            }
        }

        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        /// <summary>False takes the body and its colliders out of the simulation (no movement, queries or triggers).</summary>
        public bool simulated
        {
            get { return m_Simulated; }
            set { if (value && !m_Simulated) WakeUp(); m_Simulated = value; }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Degrees about z.</summary>
        public float rotation
        {
            get { return transform.rotation.eulerAngles.z; }
            set { RotateBy(value - rotation); }
        }

        /// <summary>Rotational inertia from the attached solid colliders' areas, scaled to the mass.</summary>
        public float inertia
        {
            get
            {
                float area = 0f, moment = 0f;
                Vector2 c = position;
                foreach (Collider2D col in gameObject.GetComponentsInChildren<Collider2D>())
                {
                    if (col.isTrigger || !col.enabled || col.attachedRigidbody != this) continue;
                    col.MassProperties(c, ref area, ref moment);
                }
                return area > 0f ? m_Mass * moment / area : 0f;
            }
        }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            WakeUp();
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass;
            else m_Force += force;
        }

        /// <summary>Torque in N·m (impulse: N·m·s); turns into degrees per second through the inertia.</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            WakeUp();
            if (mode == ForceMode2D.Impulse)
            {
                float i = inertia;
                if (i > 0f) m_AngularVelocity += torque / i * Mathf.Rad2Deg;
            }
            else m_Torque += torque;
        }

        public void MovePosition(Vector2 position)
        {
            WakeUp();
            m_HasMovePosition = true;
            m_MovePosition = position;
        }

        public void Sleep()
        {
            m_Sleeping = true;
            m_Velocity = Vector2.zero;
            m_AngularVelocity = 0f;
            m_Force = Vector2.zero;
            m_Torque = 0f;
        }

        public void WakeUp() { m_Sleeping = false; m_SleepTime = 0f; }
        public bool IsSleeping() { return m_Sleeping || m_BodyType == RigidbodyType2D.Static; }
        public bool IsAwake() { return !IsSleeping(); }

        private void RotateBy(float degrees)
        {
            if (degrees == 0f) return;
            transform.rotation = Quaternion.AngleAxis(degrees, Vector3.forward) * transform.rotation;
        }

        /// <summary>One fixed step of this body (called by Physics2D.Simulate).</summary>
        internal void Step(float dt)
        {
            if (!m_Simulated || m_BodyType == RigidbodyType2D.Static) return;
            if (m_HasMovePosition)
            {
                position = m_MovePosition;
                m_HasMovePosition = false;
            }
            else if (!m_Sleeping)
            {
                if (m_BodyType == RigidbodyType2D.Dynamic)
                {
                    m_Velocity += (Physics2D.gravity * m_GravityScale + m_Force / m_Mass) * dt;
                    m_Velocity *= 1f / (1f + dt * m_Drag);
                    float i = inertia;
                    if (i > 0f) m_AngularVelocity += m_Torque / i * Mathf.Rad2Deg * dt;
                    m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
                }
                if (m_Velocity.x != 0f || m_Velocity.y != 0f) position = position + m_Velocity * dt;
            }
            if (!m_Sleeping)
            {
                // Of the constraints, this step applies only FreezeRotation; Unity's
                // FreezePositionX and FreezePositionY are not checked here.
                if ((m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0) m_AngularVelocity = 0f;
                RotateBy(m_AngularVelocity * dt);
            }
            m_Force = Vector2.zero;
            m_Torque = 0f;
        }

        /// <summary>After the step's contacts: a body slow for long enough goes to sleep.</summary>
        internal void UpdateSleep(float dt)
        {
            if (!m_Simulated || m_BodyType == RigidbodyType2D.Static) return;
            if (!m_Sleeping)
            {
                bool slow = m_Velocity.sqrMagnitude <= k_LinearSleepTolerance * k_LinearSleepTolerance
                    && System.Math.Abs(m_AngularVelocity) <= k_AngularSleepTolerance;
                m_SleepTime = slow ? m_SleepTime + dt : 0f;
                if (m_SleepTime >= k_TimeToSleep) Sleep();
            }
        }
    }
}
