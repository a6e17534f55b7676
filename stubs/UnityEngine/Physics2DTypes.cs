// Stand-in for the Unity engine API (UnityEngine.ForceMode2D, RigidbodyType2D, RigidbodySleepMode2D, RigidbodyConstraints2D, RaycastHit2D,
// Collision2D): the plain 2D physics value types; Physics2D fills in the Collision2D of each collision message.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public enum RigidbodySleepMode2D
    {
        NeverSleep = 0,
        StartAwake = 1,
        StartAsleep = 2
    }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = 3,
        FreezeAll = 7
    }

    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;
        private float m_Fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider; m_Point = point; m_Normal = normal; m_Distance = distance; m_Fraction = fraction;
        }

        public Collider2D collider { get { return m_Collider; } }
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public float fraction { get { return m_Fraction; } set { m_Fraction = value; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        /// <summary>The hit body's transform if the collider has one, else the collider's (as in Unity).</summary>
        public Transform transform
        {
            get
            {
                Rigidbody2D body = rigidbody;
                if (body != null) return body.transform;
                if (m_Collider != null) return m_Collider.transform;
                return null;
            }
        }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    /// <summary>What a receiver of OnCollision*2D is told: collider is the other object's, otherCollider the receiver's own.</summary>
    public class Collision2D
    {
        private Collider2D m_Collider;
        private Collider2D m_OtherCollider;
        private Vector2 m_RelativeVelocity;

        internal Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity)
        {
            m_Collider = collider; m_OtherCollider = otherCollider; m_RelativeVelocity = relativeVelocity;
        }

        public Collider2D collider { get { return m_Collider; } }
        public Collider2D otherCollider { get { return m_OtherCollider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { Rigidbody2D b = rigidbody; return b != null ? b.transform : (m_Collider != null ? m_Collider.transform : null); } }
        public GameObject gameObject { get { Rigidbody2D b = rigidbody; return b != null ? b.gameObject : (m_Collider != null ? m_Collider.gameObject : null); } }
        public Vector2 relativeVelocity { get { return m_RelativeVelocity; } }
    }
}
