// Stand-in for UnityEngine 2D physics (Collider2D, Rigidbody2D, Collision2D, RaycastHit2D, ForceMode2D, Physics2D):
// a collider is the transform's scaled unit square; queries test those squares; bodies move by their velocity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public class Collider2D : Behaviour
    {
        public Collider2D() { PhysicsWorld.Hook(); }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody { get { return gameObject != null ? GetComponentInParent<Rigidbody2D>() : null; } }

        // A unit square around the offset, scaled and placed by the transform (z kept as the transform's).
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale;
                Quaternion r = t.rotation;
                Vector3 ax = r * new Vector3(s.x * 0.5f, 0f, 0f);
                Vector3 ay = r * new Vector3(0f, s.y * 0.5f, 0f);
                Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x), Math.Abs(ax.y) + Math.Abs(ay.y), 0f);
                // Unlike Unity, where a box or circle collider has its own size or radius, every
                // collider here is this scaled unit square.
                return new Bounds(t.TransformPoint(offset), ext * 2f);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public Rigidbody2D() { PhysicsWorld.Hook(); }

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            velocity += mode == ForceMode2D.Impulse ? force / m : force / m * Time.fixedDeltaTime;
        }
        public void MovePosition(Vector2 position) { this.position = position; }

        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            // No drag is applied and there are no drag settings as in Unity's Rigidbody2D, so
            // velocity changes only by gravity and added forces.
            velocity += Physics2D.gravity * gravityScale * dt;
            Transform t = transform;
            t.position += (Vector3)(velocity * dt);
            if (angularVelocity != 0f) t.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * t.rotation;
        }
    }

    // Told to the object of one collider about the other one.
    public class Collision2D
    {
        readonly Collider2D m_Self, m_Other;

        /// <summary>
        /// Unity's Collision2D also gives contact points through contacts and GetContact, but this
        /// one carries none.
        /// </summary>
        internal Collision2D(Collider2D self, Collider2D other)
        {
            m_Self = self;
            m_Other = other;
            Rigidbody2D bSelf = self ? self.attachedRigidbody : null, bOther = other ? other.attachedRigidbody : null;
            relativeVelocity = (bOther != null ? bOther.velocity : Vector2.zero) - (bSelf != null ? bSelf.velocity : Vector2.zero);
        }

        public Collider2D collider { get { return m_Other; } }
        public Collider2D otherCollider { get { return m_Self; } }
        public GameObject gameObject { get { return m_Other != null ? m_Other.gameObject : null; } }
        public Transform transform { get { return m_Other != null ? m_Other.transform : null; } }
        public Rigidbody2D rigidbody { get { return m_Other != null ? m_Other.attachedRigidbody : null; } }
        public Vector2 relativeVelocity { get; private set; }
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;

        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;

        static List<Collider2D> Candidates(int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.enabled || (c.isTrigger && !queriesHitTriggers)) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                list.Add(c);
            }
            return list;
        }

        static bool CircleTouches(Bounds b, Vector2 point, float radius)
        {
            float dx = Math.Max(b.min.x - point.x, Math.Max(0f, point.x - b.max.x));
            float dy = Math.Max(b.min.y - point.y, Math.Max(0f, point.y - b.max.y));
            return dx * dx + dy * dy <= radius * radius;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Candidates(layerMask))
                if (CircleTouches(c.bounds, point, radius)) return c;
            return null;
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var result = new List<Collider2D>();
            foreach (var c in Candidates(layerMask))
                if (CircleTouches(c.bounds, point, radius)) result.Add(c);
            return result.ToArray();
        }

        // Nearest hit; a collider that contains the origin is hit at distance 0.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            if (direction.sqrMagnitude < 1e-12f) return best;
            Vector2 d = direction.normalized;
            foreach (var c in Candidates(layerMask))
            {
                Bounds b = c.bounds;
                float tNear = 0f, tFar = distance;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 2 && !miss; i++)
                {
                    if (Math.Abs(d[i]) < 1e-12f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) miss = true;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / d[i];
                    float t2 = (b.max[i] - origin[i]) / d[i];
                    if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                    if (t1 > tNear) { tNear = t1; axis = i; }
                    if (t2 < tFar) tFar = t2;
                    if (tNear > tFar) miss = true;
                }
                if (miss || tNear >= bestT) continue;
                bestT = tNear;
                Vector2 n = Vector2.zero;
                if (axis >= 0) n[axis] = d[axis] > 0f ? -1f : 1f;
                else n = -d;
                best = new RaycastHit2D { m_Collider = c, point = origin + d * tNear, normal = n, distance = tNear };
            }
            return best;
        }
    }
}
