// Stand-in for the Unity engine API (UnityEngine.Joint2D, AnchoredJoint2D, FixedJoint2D): a fixed joint holds its connected
// body at the pose it had relative to the joint's body when the joint took hold; Physics2D.Simulate enforces it each step,
// sharing the pair's momentum.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
        private Rigidbody2D m_ConnectedBody;
        private bool m_EnableCollision;
        private float m_BreakForce = float.PositiveInfinity;
        private float m_BreakTorque = float.PositiveInfinity;

        public Rigidbody2D connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public bool enableCollision { get { return m_EnableCollision; } set { m_EnableCollision = value; } }
        public float breakForce { get { return m_BreakForce; } set { m_BreakForce = value; } }
        public float breakTorque { get { return m_BreakTorque; } set { m_BreakTorque = value; } }
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }

        internal virtual void Enforce() { }
    }

    public class AnchoredJoint2D : Joint2D
    {
        private Vector2 m_Anchor;
        private Vector2 m_ConnectedAnchor;
        private bool m_AutoConfigureConnectedAnchor = true;

        public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
        public bool autoConfigureConnectedAnchor { get { return m_AutoConfigureConnectedAnchor; } set { m_AutoConfigureConnectedAnchor = value; } }
    }

    public class FixedJoint2D : AnchoredJoint2D
    {
        private float m_DampingRatio;
        private float m_Frequency;
        // The body held and its pose in the joint body's frame, taken when the joint first holds it.
        private Rigidbody2D m_HeldBody;
        private Vector2 m_HeldLocalPosition;
        private float m_HeldLocalAngle;

        public float dampingRatio { get { return m_DampingRatio; } set { m_DampingRatio = value; } }
        public float frequency { get { return m_Frequency; } set { m_Frequency = value; } }

        internal override void Enforce()
        {
            Rigidbody2D a = attachedRigidbody;
            Rigidbody2D b = connectedBody;
            if (!isActiveAndEnabled || a == null || b == null || !a.simulated || !b.simulated || !b.gameObject.activeInHierarchy)
            {
                m_HeldBody = null;
                return;
            }
            Quaternion rotA = Quaternion.AngleAxis(a.rotation, Vector3.forward);
            if (m_HeldBody != b)
            {
                m_HeldBody = b;
                m_HeldLocalPosition = Quaternion.Inverse(rotA) * (Vector3)(b.position - a.position);
                m_HeldLocalAngle = Mathf.DeltaAngle(a.rotation, b.rotation);
                anchor = Vector2.zero;
                if (autoConfigureConnectedAnchor) connectedAnchor = b.GetPoint(a.position);
            }
            // Momentum is shared; a non-dynamic side drives the other.
            Vector2 v;
            float w;
            bool aDyn = a.bodyType == RigidbodyType2D.Dynamic, bDyn = b.bodyType == RigidbodyType2D.Dynamic;
            if (aDyn && bDyn)
            {
                float m = a.mass + b.mass;
                v = (a.velocity * a.mass + b.velocity * b.mass) / m;
                w = (a.angularVelocity * a.mass + b.angularVelocity * b.mass) / m;
            }
            else if (!aDyn) { v = a.velocity; w = a.angularVelocity; }
            else { v = b.velocity; w = b.angularVelocity; }
            if (aDyn) { a.velocity = v; a.angularVelocity = w; }
            if (bDyn) { b.velocity = v; b.angularVelocity = w; }
            if (bDyn)
            {
                b.position = a.position + (Vector2)(rotA * (Vector3)m_HeldLocalPosition);
                b.rotation = a.rotation + m_HeldLocalAngle;
            }
        }
    }
}
