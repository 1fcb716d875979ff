// Stand-in for the Unity engine (UnityEngine): physics queries and trigger/collision messages. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Whether a query hits trigger colliders (UseGlobal: it does).</summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    /// <summary>What OnCollisionEnter/Exit receive: the other collider.</summary>
    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly Rigidbody m_Body;

        internal Collision(Collider other)
        {
            m_Collider = other;
            m_Body = other.attachedRigidbody;
        }

        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Body; } }

        /// <summary>Transform of the other rigidbody, else of the other collider.</summary>
        public Transform transform { get { return m_Body != null ? m_Body.transform : m_Collider.transform; } }

        /// <summary>GameObject of the other rigidbody, else of the other collider.</summary>
        public GameObject gameObject { get { return m_Body != null ? m_Body.gameObject : m_Collider.gameObject; } }
    }

    /// <summary>
    /// World-space collider shape: a sphere, or an oriented box (unit axes and half extents along them).
    /// </summary>
    internal struct PhysicsShape
    {
        public bool isSphere;
        public Vector3 center;
        public float radius;
        public Vector3 axisX;
        public Vector3 axisY;
        public Vector3 axisZ;
        public Vector3 half;

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.isSphere = true;
            s.center = center;
            s.radius = radius;
            return s;
        }

        /// <summary>Box of size around localCenter in the space of t, taken through TransformPoint.</summary>
        public static PhysicsShape Box(Transform t, Vector3 localCenter, Vector3 size)
        {
            PhysicsShape s = new PhysicsShape();
            Vector3 c = t.TransformPoint(localCenter);
            Quaternion rot = t.rotation;
            float hx, hy, hz;
            s.center = c;
            s.axisX = Axis(t.TransformPoint(localCenter + new Vector3(size.x * 0.5f, 0f, 0f)) - c, rot * Vector3.right, out hx);
            s.axisY = Axis(t.TransformPoint(localCenter + new Vector3(0f, size.y * 0.5f, 0f)) - c, rot * Vector3.up, out hy);
            s.axisZ = Axis(t.TransformPoint(localCenter + new Vector3(0f, 0f, size.z * 0.5f)) - c, rot * Vector3.forward, out hz);
            s.half = new Vector3(hx, hy, hz);
            return s;
        }

        private static Vector3 Axis(Vector3 v, Vector3 fallback, out float length)
        {
            length = v.magnitude;
            return length > 1e-6f ? v / length : fallback;
        }

        /// <summary>World axis-aligned box around the shape (same as through the 8 corners).</summary>
        public Bounds bounds
        {
            get
            {
                if (isSphere)
                {
                    return new Bounds(center, Vector3.one * (2f * radius));
                }
                Vector3 e = new Vector3(
                    Math.Abs(axisX.x) * half.x + Math.Abs(axisY.x) * half.y + Math.Abs(axisZ.x) * half.z,
                    Math.Abs(axisX.y) * half.x + Math.Abs(axisY.y) * half.y + Math.Abs(axisZ.y) * half.z,
                    Math.Abs(axisX.z) * half.x + Math.Abs(axisY.z) * half.y + Math.Abs(axisZ.z) * half.z);
                return new Bounds(center, e * 2f);
            }
        }

        private Vector3 ToBox(Vector3 v)
        {
            return new Vector3(Vector3.Dot(v, axisX), Vector3.Dot(v, axisY), Vector3.Dot(v, axisZ));
        }

        /// <summary>
        /// Ray (unit direction) against the shape's surface. A ray starting inside the shape does not hit it.
        /// </summary>
        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (isSphere)
            {
                Vector3 m = origin - center;
                float b = Vector3.Dot(m, direction);
                float c = m.sqrMagnitude - radius * radius;
                if (c < 0f || b > 0f)
                {
                    return false;
                }
                float disc = b * b - c;
                if (disc < 0f)
                {
                    return false;
                }
                distance = -b - (float)Math.Sqrt(disc);
                if (distance > maxDistance)
                {
                    return false;
                }
                normal = (origin + direction * distance - center).normalized;
                return true;
            }
            Vector3 o = ToBox(origin - center);
            Vector3 d = ToBox(direction);
            float[] oa = { o.x, o.y, o.z };
            float[] da = { d.x, d.y, d.z };
            float[] ha = { half.x, half.y, half.z };
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int face = -1;
            float faceSign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(da[i]) < 1e-8f)
                {
                    if (Math.Abs(oa[i]) > ha[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-ha[i] - oa[i]) / da[i];
                float t2 = (ha[i] - oa[i]) / da[i];
                float enter = Math.Min(t1, t2);
                float exit = Math.Max(t1, t2);
                if (enter > tMin)
                {
                    tMin = enter;
                    face = i;
                    faceSign = da[i] > 0f ? -1f : 1f;
                }
                tMax = Math.Min(tMax, exit);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (face < 0 || tMin < 0f || tMin > maxDistance)
            {
                return false;
            }
            distance = tMin;
            normal = (face == 0 ? axisX : face == 1 ? axisY : axisZ) * faceSign;
            return true;
        }

        /// <summary>True when the shape and the sphere overlap or touch.</summary>
        public bool OverlapsSphere(Vector3 sphereCenter, float sphereRadius)
        {
            if (isSphere)
            {
                float r = radius + sphereRadius;
                return (sphereCenter - center).sqrMagnitude <= r * r;
            }
            Vector3 p = ToBox(sphereCenter - center);
            Vector3 q = new Vector3(Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));
            return (p - q).sqrMagnitude <= sphereRadius * sphereRadius;
        }

        /// <summary>True when the shapes overlap or touch (boxes by the separating axis test).</summary>
        public bool Overlaps(PhysicsShape other)
        {
            if (isSphere)
            {
                return other.OverlapsSphere(center, radius);
            }
            if (other.isSphere)
            {
                return OverlapsSphere(other.center, other.radius);
            }
            Vector3[] au = { axisX, axisY, axisZ };
            Vector3[] bu = { other.axisX, other.axisY, other.axisZ };
            float[] ae = { half.x, half.y, half.z };
            float[] be = { other.half.x, other.half.y, other.half.z };
            float[,] r = new float[3, 3];
            float[,] absR = new float[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    r[i, j] = Vector3.Dot(au[i], bu[j]);
                    absR[i, j] = Math.Abs(r[i, j]) + 1e-6f;
                }
            }
            Vector3 tv = other.center - center;
            float[] t = { Vector3.Dot(tv, au[0]), Vector3.Dot(tv, au[1]), Vector3.Dot(tv, au[2]) };
            for (int i = 0; i < 3; i++)
            {
                float rb = be[0] * absR[i, 0] + be[1] * absR[i, 1] + be[2] * absR[i, 2];
                if (Math.Abs(t[i]) > ae[i] + rb)
                {
                    return false;
                }
            }
            for (int j = 0; j < 3; j++)
            {
                float ra = ae[0] * absR[0, j] + ae[1] * absR[1, j] + ae[2] * absR[2, j];
                if (Math.Abs(t[0] * r[0, j] + t[1] * r[1, j] + t[2] * r[2, j]) > ra + be[j])
                {
                    return false;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                int i1 = (i + 1) % 3, i2 = (i + 2) % 3;
                for (int j = 0; j < 3; j++)
                {
                    int j1 = (j + 1) % 3, j2 = (j + 2) % 3;
                    float ra = ae[i1] * absR[i2, j] + ae[i2] * absR[i1, j];
                    float rb = be[j1] * absR[i, j2] + be[j2] * absR[i, j1];
                    if (Math.Abs(t[i2] * r[i1, j] - t[i1] * r[i2, j]) > ra + rb)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Physics queries against the enabled colliders of active scene objects, and the trigger/collision messages
    /// sent after each fixed step.
    /// </summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Overlapping collider pairs of the last step, by the pair of instance ids.</summary>
        private static Dictionary<long, ContactPair> contacts = new Dictionary<long, ContactPair>();

        private struct ContactPair
        {
            public Collider a;
            public Collider b;
            public bool trigger;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hitInfo;
            return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Nearest hit along the ray within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit hit in Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (!found || hit.m_Distance < hitInfo.m_Distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hitInfo;
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every collider hit along the ray (in no particular order).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return new List<RaycastHit>(Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction)).ToArray();
        }

        /// <summary>True when any collider overlaps the sphere.</summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                PhysicsShape shape;
                if (c.GetShape(out shape) && shape.OverlapsSphere(position, radius))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Every collider overlapping the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                PhysicsShape shape;
                if (c.GetShape(out shape) && shape.OverlapsSphere(position, radius))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        private static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                yield break;
            }
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                PhysicsShape shape;
                float distance;
                Vector3 normal;
                if (c.GetShape(out shape) && shape.Raycast(origin, dir, maxDistance, out distance, out normal))
                {
                    RaycastHit hit = new RaycastHit();
                    hit.m_Collider = c;
                    hit.m_Distance = distance;
                    hit.m_Point = origin + dir * distance;
                    hit.m_Normal = normal;
                    yield return hit;
                }
            }
        }

        /// <summary>Every collider made (GameObject.Attach), so queries need not search the scene; destroyed ones are dropped when met.</summary>
        internal static readonly List<Collider> colliders = new List<Collider>();

        /// <summary>The colliders on active scene objects, as FindObjectsOfType would give them.</summary>
        private static Collider[] SceneColliders()
        {
            colliders.RemoveAll(c => c.destroyed);
            List<Collider> result = new List<Collider>();
            foreach (Collider c in colliders)
            {
                if (c.gameObject.activeInHierarchy && !c.gameObject.isAsset)
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        /// <summary>Enabled colliders on active scene objects in layerMask, triggers as queryTriggerInteraction says.</summary>
        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (Collider c in SceneColliders())
            {
                // UseGlobal always counts triggers in this stub. Unity instead follows
                // Physics.queriesHitTriggers, which defaults to true.
                if (!c.enabled || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                yield return c;
            }
        }

        /// <summary>
        /// Called by the engine after each fixed step: moves non-kinematic bodies by their velocity, then sends
        /// OnTriggerEnter/Stay/Exit (when either collider is a trigger and either has a Rigidbody) or
        /// OnCollisionEnter/Exit (when neither is a trigger and either has a non-kinematic Rigidbody) to both
        /// GameObjects and to the GameObjects of their rigidbodies. As in Unity, a pair whose collider gets disabled,
        /// deactivated or destroyed is dropped without an Exit message.
        /// </summary>
        internal static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            // Nothing after this moves a body, so the overlaps found below only produce messages.
            // Unity, by contrast, pushes colliding non-kinematic bodies apart.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.Integrate(dt);
            }

            List<Collider> colliders = new List<Collider>();
            List<PhysicsShape> shapes = new List<PhysicsShape>();
            List<Bounds> bounds = new List<Bounds>();
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (Collider c in SceneColliders())
            {
                PhysicsShape shape;
                if (!c.enabled || !c.GetShape(out shape))
                {
                    continue;
                }
                colliders.Add(c);
                shapes.Add(shape);
                bounds.Add(shape.bounds);
                bodies.Add(c.attachedRigidbody);
            }

            Dictionary<long, ContactPair> current = new Dictionary<long, ContactPair>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Rigidbody bodyA = bodies[i];
                if (bodyA == null)
                {
                    continue;
                }
                for (int j = 0; j < colliders.Count; j++)
                {
                    Rigidbody bodyB = bodies[j];
                    if (j == i || (bodyB != null && (j < i || bodyB == bodyA)))
                    {
                        continue;
                    }
                    bool trigger = colliders[i].isTrigger || colliders[j].isTrigger;
                    if (!trigger && bodyA.isKinematic && (bodyB == null || bodyB.isKinematic))
                    {
                        continue;
                    }
                    // Layers are never consulted for contact pairs in this stub. Unity skips pairs
                    // whose layers are switched off in its layer collision matrix.
                    if (!bounds[i].Intersects(bounds[j]) || !shapes[i].Overlaps(shapes[j]))
                    {
                        continue;
                    }
                    ContactPair pair = new ContactPair();
                    int idA = colliders[i].GetInstanceID();
                    int idB = colliders[j].GetInstanceID();
                    pair.a = idA < idB ? colliders[i] : colliders[j];
                    pair.b = idA < idB ? colliders[j] : colliders[i];
                    pair.trigger = trigger;
                    current[PairKey(idA, idB)] = pair;
                }
            }

            List<ContactPair> enters = new List<ContactPair>();
            List<ContactPair> stays = new List<ContactPair>();
            List<ContactPair> exits = new List<ContactPair>();
            foreach (KeyValuePair<long, ContactPair> entry in current)
            {
                if (!contacts.ContainsKey(entry.Key))
                {
                    enters.Add(entry.Value);
                }
                else if (entry.Value.trigger)
                {
                    // Only trigger pairs get a Stay message here, so an overlapping non-trigger
                    // pair sends nothing between Enter and Exit. Unity sends OnCollisionStay on
                    // every step while such a pair keeps touching.
                    stays.Add(entry.Value);
                }
            }
            foreach (KeyValuePair<long, ContactPair> entry in contacts)
            {
                if (!current.ContainsKey(entry.Key) && IsLive(entry.Value.a) && IsLive(entry.Value.b))
                {
                    exits.Add(entry.Value);
                }
            }
            contacts = current;

            foreach (ContactPair pair in enters)
            {
                SendPair(pair, pair.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
            }
            foreach (ContactPair pair in stays)
            {
                SendPair(pair, "OnTriggerStay");
            }
            foreach (ContactPair pair in exits)
            {
                SendPair(pair, pair.trigger ? "OnTriggerExit" : "OnCollisionExit");
            }
        }

        /// <summary>Forgets all overlapping pairs (between tests).</summary>
        internal static void Reset()
        {
            contacts = new Dictionary<long, ContactPair>();
            colliders.Clear();
        }

        private static long PairKey(int idA, int idB)
        {
            int lo = Math.Min(idA, idB);
            int hi = Math.Max(idA, idB);
            return ((long)lo << 32) | (uint)hi;
        }

        private static bool IsLive(Collider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        private static void SendPair(ContactPair pair, string message)
        {
            Send(pair.a, pair.b, message, pair.trigger);
            Send(pair.b, pair.a, message, pair.trigger);
        }

        /// <summary>Sends message about other to self's GameObject and to its rigidbody's GameObject.</summary>
        private static void Send(Collider self, Collider other, string message, bool trigger)
        {
            if (self == null || other == null)
            {
                return;
            }
            object arg = trigger ? (object)other : new Collision(other);
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go && body.gameObject != null)
            {
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
