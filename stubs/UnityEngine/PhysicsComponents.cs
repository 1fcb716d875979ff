// Stand-in for the Unity engine (UnityEngine): colliders, rigidbody and joints. Not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of all colliders. A plain Collider (and MeshCollider) has the shape of a unit box at its transform.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private bool m_IsTrigger;

        /// <summary>A disabled collider takes no part in queries or trigger/collision messages.</summary>
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The Rigidbody on this GameObject or its nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>World-space axis-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get
            {
                PhysicsShape shape;
                if (GetShape(out shape))
                {
                    return shape.bounds;
                }
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>World-space shape used by queries; false when the collider has none.</summary>
        internal virtual bool GetShape(out PhysicsShape shape)
        {
            shape = PhysicsShape.Box(transform, Vector3.zero, Vector3.one);
            return true;
        }
    }

    /// <summary>Box collider: a box of size around center, in the local space of the transform.</summary>
    public class BoxCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool GetShape(out PhysicsShape shape)
        {
            shape = PhysicsShape.Box(transform, m_Center, m_Size);
            return true;
        }
    }

    /// <summary>Sphere collider: radius scaled by the largest component of the transform's scale.</summary>
    public class SphereCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool GetShape(out PhysicsShape shape)
        {
            Vector3 s = transform.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            shape = PhysicsShape.Sphere(transform.TransformPoint(m_Center), m_Radius * scale);
            return true;
        }
    }

    /// <summary>Capsule collider, treated as the box around the capsule.</summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField]
        private Vector3 m_Center;

        [SerializeField]
        private float m_Radius = 0.5f;

        [SerializeField]
        private float m_Height = 2f;

        [SerializeField]
        private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>Axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override bool GetShape(out PhysicsShape shape)
        {
            float d = 2f * m_Radius;
            float length = Math.Max(m_Height, d);
            Vector3 size = m_Direction == 0 ? new Vector3(length, d, d) : m_Direction == 2 ? new Vector3(d, d, length) : new Vector3(d, length, d);
            shape = PhysicsShape.Box(transform, m_Center, size);
            return true;
        }
    }

    /// <summary>Mesh collider; without mesh data it is a unit box at its transform.</summary>
    public class MeshCollider : Collider
    {
    }

    /// <summary>Wheel collider: only reports its pose; it takes no part in queries or messages.</summary>
    public class WheelCollider : Collider
    {
        /// <summary>World position and rotation of the wheel (those of its transform).</summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation;
        }

        internal override bool GetShape(out PhysicsShape shape)
        {
            shape = default(PhysicsShape);
            return false;
        }
    }

    /// <summary>
    /// Rigid body. Position and rotation are those of the transform. A non-kinematic body moves by its velocity and
    /// angular velocity at each physics step; there is no gravity and no contact response.
    /// </summary>
    public class Rigidbody : Component
    {
        [SerializeField]
        private float m_Mass = 1f;

        [SerializeField]
        private bool m_UseGravity = true;

        [SerializeField]
        private bool m_IsKinematic;

        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private Vector3 m_CenterOfMass;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        /// <summary>Radians per second about the axis of the vector.</summary>
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }

        public Vector3 centerOfMass { get { return m_CenterOfMass; } set { m_CenterOfMass = value; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        /// <summary>Continuous force over one physics step.</summary>
        public void AddForce(Vector3 force)
        {
            if (!m_IsKinematic)
            {
                m_Velocity += force / m_Mass * Time.fixedDeltaTime;
            }
        }

        /// <summary>One physics step of motion for a non-kinematic body.</summary>
        internal void Integrate(float dt)
        {
            if (m_IsKinematic)
            {
                return;
            }
            if (m_Velocity.sqrMagnitude > 0f)
            {
                transform.position = transform.position + m_Velocity * dt;
            }
            float turn = m_AngularVelocity.magnitude;
            if (turn > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(turn * dt * Mathf.Rad2Deg, m_AngularVelocity) * transform.rotation;
            }
        }
    }

    /// <summary>Physics material asset (state only).</summary>
    public class PhysicMaterial : Object
    {
    }

    /// <summary>Spring settings of a joint.</summary>
    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    /// <summary>Joint between this body and connectedBody (state only; not simulated).</summary>
    public class Joint : Component
    {
        [SerializeField]
        private Rigidbody m_ConnectedBody;

        [SerializeField]
        private Vector3 m_Anchor;

        [SerializeField]
        private Vector3 m_Axis = Vector3.right;

        [SerializeField]
        private bool m_EnableCollision;

        public Rigidbody connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public Vector3 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public Vector3 axis { get { return m_Axis; } set { m_Axis = value; } }
        public bool enableCollision { get { return m_EnableCollision; } set { m_EnableCollision = value; } }
    }

    /// <summary>Hinge joint (state only).</summary>
    public class HingeJoint : Joint
    {
        [SerializeField]
        private bool m_UseSpring;

        [SerializeField]
        private JointSpring m_Spring;

        public bool useSpring { get { return m_UseSpring; } set { m_UseSpring = value; } }
        public JointSpring spring { get { return m_Spring; } set { m_Spring = value; } }
    }
}
