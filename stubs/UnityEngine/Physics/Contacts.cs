// Stand-in for UnityEngine.Collision and ContactPoint, and the per-fixed-step pass that moves rigidbodies and sends
// OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit (and the 2D variants) for overlapping collider boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Collider m_This, m_Other;

        public Vector3 point { get; internal set; }
        // Points away from the other collider, towards this one.
        public Vector3 normal { get; internal set; }
        // Negative: how deep the two boxes overlap along the normal.
        public float separation { get; internal set; }
        public Collider thisCollider { get { return m_This; } }
        public Collider otherCollider { get { return m_Other; } }
    }

    // Told to the object of one collider about the other one.
    public class Collision
    {
        readonly Collider m_Other;
        readonly ContactPoint[] m_Contacts;

        internal Collision(Collider self, Collider other, bool withContacts)
        {
            m_Other = other;
            m_Contacts = withContacts ? new[] { PhysicsWorld.Contact(self, other) } : new ContactPoint[0];
            Rigidbody bSelf = self ? self.attachedRigidbody : null, bOther = other ? other.attachedRigidbody : null;
            Vector3 vSelf = bSelf != null ? bSelf.velocity : Vector3.zero;
            Vector3 vOther = bOther != null ? bOther.velocity : Vector3.zero;
            relativeVelocity = vOther - vSelf;
        }

        public Collider collider { get { return m_Other; } }
        public GameObject gameObject { get { return m_Other != null ? m_Other.gameObject : null; } }
        public Transform transform { get { return m_Other != null ? m_Other.transform : null; } }
        public Rigidbody rigidbody { get { return m_Other != null ? m_Other.attachedRigidbody : null; } }
        public Vector3 relativeVelocity { get; private set; }
        public ContactPoint[] contacts { get { return (ContactPoint[])m_Contacts.Clone(); } }
        public int contactCount { get { return m_Contacts.Length; } }
        public ContactPoint GetContact(int index) { return m_Contacts[index]; }
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts)
        {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }

    internal static class PhysicsWorld
    {
        enum Kind { Trigger, Collision, Trigger2D, Collision2D }

        struct Pair
        {
            public Component a, b;
            public Kind kind;
        }

        static Dictionary<long, Pair> s_Pairs = new Dictionary<long, Pair>();

        // Keeps exactly one subscription (Engine.Reset clears the event, so every new body re-hooks).
        internal static void Hook()
        {
            Engine.OnFixedStep -= Step;
            Engine.OnFixedStep += Step;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            // Bodies move only by their own Integrate, so overlapping solid bodies are reported
            // but never pushed apart, whereas Unity's solver separates them.
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) if (rb) rb.Integrate(dt);
            foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>()) if (rb) rb.Integrate(dt);

            var now = new Dictionary<long, Pair>();
            Find3D(now);
            Find2D(now);

            var before = s_Pairs;
            s_Pairs = now;
            foreach (var kv in now)
            {
                Pair old;
                bool stay = before.TryGetValue(kv.Key, out old) && old.kind == kv.Value.kind;
                Send(kv.Value, stay ? "Stay" : "Enter");
            }
            foreach (var kv in before)
            {
                Pair cur;
                if (!now.TryGetValue(kv.Key, out cur) || cur.kind != kv.Value.kind) Send(kv.Value, "Exit");
            }
        }

        static long Key(Component a, Component b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int t = x; x = y; y = t; }
            return ((long)x << 32) ^ (uint)y;
        }

        static void Find3D(Dictionary<long, Pair> now)
        {
            var cols = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && !(c is WheelCollider)) cols.Add(c);
            var boxes = new Bounds[cols.Count];
            var bodies = new Rigidbody[cols.Count];
            // The colliders with a body, in order: two colliders with none never meet.
            var moving = new List<int>();
            for (int i = 0; i < cols.Count; i++) { boxes[i] = cols[i].bounds; bodies[i] = cols[i].attachedRigidbody; if (bodies[i] != null) moving.Add(i); }
            for (int i = 0; i < cols.Count; i++)
            {
                foreach (int j in bodies[i] != null ? Enumerable.Range(i + 1, cols.Count - i - 1) : moving.Where(j => j > i))
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (ra != null && ra == rb) continue;
                    if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
                    // Overlap is judged on the world bounds boxes, so a sphere, capsule or mesh
                    // collider meets whatever its box meets, unlike Unity, which tests the real
                    // shapes.
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    // Two solid colliders report a collision only when one of them is moved by physics.
                    if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
                    now[Key(cols[i], cols[j])] = new Pair { a = cols[i], b = cols[j], kind = trigger ? Kind.Trigger : Kind.Collision };
                }
            }
        }

        static void Find2D(Dictionary<long, Pair> now)
        {
            var cols = new List<Collider2D>();
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled) cols.Add(c);
            var boxes = new Bounds[cols.Count];
            var bodies = new Rigidbody2D[cols.Count];
            for (int i = 0; i < cols.Count; i++) { boxes[i] = cols[i].bounds; bodies[i] = cols[i].attachedRigidbody; }
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Rigidbody2D ra = bodies[i], rb = bodies[j];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    if (!Overlap2D(boxes[i], boxes[j])) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
                    now[Key(cols[i], cols[j])] = new Pair { a = cols[i], b = cols[j], kind = trigger ? Kind.Trigger2D : Kind.Collision2D };
                }
            }
        }

        // 2D physics ignores z.
        static bool Overlap2D(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }

        static void Send(Pair p, string phase)
        {
            switch (p.kind)
            {
                case Kind.Trigger:
                    Deliver(p.a, Body(p.a), "OnTrigger" + phase, p.b);
                    Deliver(p.b, Body(p.b), "OnTrigger" + phase, p.a);
                    break;
                case Kind.Collision:
                {
                    bool contacts = phase != "Exit" && p.a && p.b;
                    var ca = (Collider)p.a;
                    var cb = (Collider)p.b;
                    if (ca) Deliver(ca, Body(ca), "OnCollision" + phase, new Collision(ca, cb, contacts));
                    if (cb) Deliver(cb, Body(cb), "OnCollision" + phase, new Collision(cb, ca, contacts));
                    break;
                }
                case Kind.Trigger2D:
                    Deliver(p.a, Body(p.a), "OnTrigger" + phase + "2D", p.b);
                    Deliver(p.b, Body(p.b), "OnTrigger" + phase + "2D", p.a);
                    break;
                case Kind.Collision2D:
                {
                    var ca = (Collider2D)p.a;
                    var cb = (Collider2D)p.b;
                    if (ca) Deliver(ca, Body(ca), "OnCollision" + phase + "2D", new Collision2D(ca, cb));
                    if (cb) Deliver(cb, Body(cb), "OnCollision" + phase + "2D", new Collision2D(cb, ca));
                    break;
                }
            }
        }

        static Component Body(Component c)
        {
            if (!c) return null;
            if (c is Collider c3) return c3.attachedRigidbody;
            return ((Collider2D)c).attachedRigidbody;
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Deliver(Component self, Component body, string message, object arg)
        {
            if (!self) return;
            GameObject go = self.gameObject;
            if (go) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body && body.gameObject != go && body.gameObject) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // One contact at the middle of the overlap of the two boxes, facing along the axis of least overlap.
        internal static ContactPoint Contact(Collider self, Collider other)
        {
            // Unity reports points on the touching surfaces, often several of them, but here there
            // is always exactly one, taken from the boxes, with a normal along a world axis.
            Bounds a = self.bounds, b = other.bounds;
            Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max);
            Vector3 depth = hi - lo;
            int axis = 0;
            if (depth.y < depth[axis]) axis = 1;
            if (depth.z < depth[axis]) axis = 2;
            Vector3 n = Vector3.zero;
            n[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
            var cp = new ContactPoint();
            cp.m_This = self;
            cp.m_Other = other;
            cp.point = (lo + hi) * 0.5f;
            cp.normal = n;
            cp.separation = -Math.Max(0f, depth[axis]);
            return cp;
        }
    }
}
