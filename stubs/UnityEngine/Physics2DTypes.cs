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
        StartAwake = 1,
        StartAsleep = 2
    }

    [System.Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezeRotation = 4
    }

    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private float m_Distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            m_Collider = collider; m_Point = point; m_Distance = distance;
        }

        public Collider2D collider { get { return m_Collider; } }
        public Vector2 point { get { return m_Point; } }
        public float distance { get { return m_Distance; } }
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
    }

    /// <summary>What a receiver of OnCollision*2D is told: the other object's collider's body and the relative velocity.</summary>
    public class Collision2D
    {
        private Collider2D m_Collider;
        private Vector2 m_RelativeVelocity;

        internal Collision2D(Collider2D collider, Vector2 relativeVelocity)
        {
            m_Collider = collider; m_RelativeVelocity = relativeVelocity;
        }

        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Vector2 relativeVelocity { get { return m_RelativeVelocity; } }
    }
}
