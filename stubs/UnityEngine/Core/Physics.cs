// Stand-in for Unity's physics (host engine, not rebuilt): forces applied in the physics step, velocity integration, axis-aligned box overlaps (a moving body is pushed out of static colliders), ray/sphere queries.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;

        // As in Unity: the rigidbody's transform when the collider has one, else the collider's.
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public class ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    // What one side of a contact is told about the other side.
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider?.transform;
        public GameObject gameObject => transform?.gameObject;
        public ContactPoint[] contacts { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;
        public static Vector3 gravity { get; } = new Vector3(0f, -9.81f, 0f);

        private static HashSet<long> touching = new HashSet<long>();

        // ---------------- queries (enabled colliders on active scene objects, triggers included) ----------------

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers)
        {
            int n = 0;
            foreach (Collider c in Queryable(layerMask))
            {
                if (n >= results.Length) break;
                c.GetBox(out Vector3 min, out Vector3 max);
                Vector3 closest = Vector3.Min(Vector3.Max(position, min), max);
                if ((closest - position).sqrMagnitude <= radius * radius) results[n++] = c;
            }
            return n;
        }

        private static IEnumerable<Collider> Queryable(int layerMask)
        {
            foreach (Collider c in Runtime.Live<Collider>())
                if (c.enabled && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & layerMask) != 0) yield return c;
        }

        // Ray (radius 0) or swept sphere (box grown by the radius) against each box; nearest hit.
        // As in Unity, a collider that already contains the start point is not hit.
        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1e-12f) return false;
            float best = float.PositiveInfinity;
            bool hit = false;
            Vector3 grow = new Vector3(radius, radius, radius);
            foreach (Collider c in Queryable(layerMask))
            {
                c.GetBox(out Vector3 min, out Vector3 max);
                if (!Slab(origin, dir, min - grow, max + grow, out float t)) continue;
                if (t > maxDistance || t >= best) continue;
                best = t;
                hit = true;
                Vector3 center = origin + dir * t;
                Vector3 point = radius > 0f ? Vector3.Min(Vector3.Max(center, min), max) : center;
                hitInfo = new RaycastHit { point = point, distance = t, collider = c };
            }
            return hit;
        }

        // Entry distance of the ray into the box (false when missing it or starting inside).
        private static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter)
        {
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter) tEnter = t1;
                if (t2 < tExit) tExit = t2;
            }
            return tEnter <= tExit && tEnter >= 0f;
        }

        // ---------------- simulation (one fixed step) ----------------

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in Runtime.Live<Rigidbody>())
                if (rb.gameObject.activeInHierarchy) rb.Integrate(dt);
            DetectContacts();
        }

        private static void DetectContacts()
        {
            List<Collider> list = new List<Collider>(Queryable(AllLayers));
            Vector3[] mins = new Vector3[list.Count], maxs = new Vector3[list.Count];
            Rigidbody[] bodies = new Rigidbody[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                list[i].GetBox(out mins[i], out maxs[i]);
                bodies[i] = list[i].attachedRigidbody;
            }
            HashSet<long> now = new HashSet<long>();
            List<Action> messages = new List<Action>();
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ReferenceEquals(ra, rb)) continue;
                    if (!Overlap(mins[i], maxs[i], mins[j], maxs[j])) continue;
                    Collider a = list[i], b = list[j];
                    long key = a.instanceId < b.instanceId ? ((long)a.instanceId << 32) | (uint)b.instanceId : ((long)b.instanceId << 32) | (uint)a.instanceId;
                    now.Add(key);
                    if (!a.isTrigger && !b.isTrigger && (ra == null || rb == null)) Separate(ra ?? rb, mins[i], maxs[i], mins[j], maxs[j], ra == null);
                    if (touching.Contains(key)) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        messages.Add(() => { Notify(a, "OnTriggerEnter", b); Notify(b, "OnTriggerEnter", a); });
                    }
                    else if ((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))
                    {
                        Collision forA = MakeCollision(a, b, mins[j], maxs[j]);
                        Collision forB = MakeCollision(b, a, mins[i], maxs[i]);
                        messages.Add(() => { Notify(a, "OnCollisionEnter", forA); Notify(b, "OnCollisionEnter", forB); });
                    }
                }
            touching = now;
            foreach (Action m in messages) m();
        }

        // Collision response, for a moving body against a static collider only: the body is moved
        // out along the axis of least overlap (to touching, so the contact stays) and loses its
        // velocity into the collider on that axis.
        private static void Separate(Rigidbody body, Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax, bool bodyIsB)
        {
            if (body.isKinematic) return;
            Vector3 smin = bodyIsB ? bmin : amin, smax = bodyIsB ? bmax : amax;
            Vector3 omin = bodyIsB ? amin : bmin, omax = bodyIsB ? amax : bmax;
            int axis = 0;
            float best = float.PositiveInfinity, push = 0f;
            for (int k = 0; k < 3; k++)
            {
                float up = omax[k] - smin[k], down = smax[k] - omin[k];
                float d = up < down ? up : -down;
                if (Math.Abs(d) < best) { best = Math.Abs(d); push = d; axis = k; }
            }
            Vector3 move = Vector3.zero;
            move[axis] = push;
            body.transform.position = body.transform.position + move;
            Vector3 v = body.velocity;
            if (v[axis] * push < 0f) { v[axis] = 0f; body.velocity = v; }
        }

        private static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax) =>
            amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;

        // The contact point is the point of the other box closest to this collider's centre.
        private static Collision MakeCollision(Collider self, Collider other, Vector3 otherMin, Vector3 otherMax)
        {
            self.GetBox(out Vector3 min, out Vector3 max);
            Vector3 center = (min + max) * 0.5f;
            Vector3 point = Vector3.Min(Vector3.Max(center, otherMin), otherMax);
            return new Collision
            {
                collider = other,
                contacts = new[] { new ContactPoint { point = point } },
            };
        }

        // To the collider's own object, and to its rigidbody's object when that is another one.
        private static void Notify(Collider self, string message, object arg)
        {
            if (self.destroyed || !self.gameObject.activeInHierarchy) return;
            SendAll(self.gameObject, message, arg);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && !ReferenceEquals(body.gameObject, self.gameObject)) SendAll(body.gameObject, message, arg);
        }

        // Sent to every woken behaviour on the object, enabled or not (as in Unity).
        private static void SendAll(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Runtime.Send(mb, message, arg);
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private Vector3 m_Velocity;
        [SerializeField] private Vector3 m_AngularVelocity;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private float m_Mass = 1f;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        // As in Unity, forces accumulate and are applied in the next physics step, on top of whatever
        // velocity was set in between (a FixedUpdate that reads the velocity, adds forces and writes
        // the velocity back keeps them). The change is worked out here with the fixed step.
        private Vector3 pendingVelocity;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            pendingVelocity += Change(force, mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        // Force: F/mass*dt, Acceleration: a*dt, Impulse: F/mass.
        private Vector3 Change(Vector3 v, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: return v * (dt / m_Mass);
                case ForceMode.Acceleration: return v * dt;
                case ForceMode.Impulse: return v / m_Mass;
                default: return v;
            }
        }

        internal void Integrate(float dt)
        {
            Vector3 added = pendingVelocity;
            pendingVelocity = Vector3.zero;
            if (m_IsKinematic) return;
            m_Velocity += added;
            if (m_UseGravity) m_Velocity += Physics.gravity * dt;
            transform.position = transform.position + m_Velocity * dt;
            float w = m_AngularVelocity.magnitude;
            if (w > 1e-6f)
                transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        // Collider is not a Behaviour but has its own enabled flag.
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // World axis-aligned box; a plain Collider is a point at the object's position.
        internal virtual void GetBox(out Vector3 min, out Vector3 max)
        {
            min = max = transform.position;
        }
    }

    // Axis-aligned: size scaled by the object's lossyScale, centred on its position; rotation is ignored.
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override void GetBox(out Vector3 min, out Vector3 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 c = transform.position;
            Vector3 s = Vector3.Scale(m_Size, scale);
            Vector3 half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            min = c - half;
            max = c + half;
        }
    }
}
