// Stand-in for the Unity engine API (UnityEngine.Joint2D, FixedJoint2D): a fixed joint holds its connected
// body at the pose it had relative to the joint's body when the joint took hold; Physics2D.Simulate enforces it each step,
// sharing the pair's momentum.
namespace UnityEngine
{
    public class Joint2D : Behaviour
    {
        private Rigidbody2D m_ConnectedBody;

        public Rigidbody2D connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public Rigidbody2D attachedRigidbody { get { return GetComponent<Rigidbody2D>(); } }

        internal virtual void Enforce() { }
    }

    public class FixedJoint2D : Joint2D
    {
        // The body held and its pose in the joint body's frame, taken when the joint first holds it.
        private Rigidbody2D m_HeldBody;
        private Vector2 m_HeldLocalPosition;
        private float m_HeldLocalAngle;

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
