// Stand-in for Unity's UnityEngine.AI.NavMeshAgent: straight-line steering toward the destination, no navmesh. Not the real engine.
namespace UnityEngine.AI
{
    /// <summary>
    /// Keeps the destination; remainingDistance is the straight-line distance to it and desiredVelocity
    /// points at it with <see cref="speed"/> until within stoppingDistance. It does not move the
    /// transform itself: the character driven by desiredVelocity does.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        [SerializeField]
        private float m_Speed = 3.5f;

        [SerializeField]
        private float m_StoppingDistance = 0f;

        [System.NonSerialized]
        private bool m_HasDestination;

        [System.NonSerialized]
        private Vector3 m_Destination;

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        public bool updateRotation { get; set; } = true;

        public bool updatePosition { get; set; } = true;

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasDestination = true;
            return true;
        }

        /// <summary>Straight-line distance to the destination (0 with none).</summary>
        public float remainingDistance
        {
            get { return m_HasDestination ? Vector3.Distance(transform.position, m_Destination) : 0f; }
        }

        public Vector3 desiredVelocity
        {
            get
            {
                if (!m_HasDestination || !isActiveAndEnabled)
                {
                    return Vector3.zero;
                }
                Vector3 toTarget = m_Destination - transform.position;
                if (toTarget.magnitude <= m_StoppingDistance || toTarget.magnitude < 1e-5f)
                {
                    return Vector3.zero;
                }
                return toTarget.normalized * m_Speed;
            }
        }
    }
}
