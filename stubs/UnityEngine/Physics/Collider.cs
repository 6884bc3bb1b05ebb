// Stand-in for UnityEngine 3D colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider,
// WheelCollider, PhysicMaterial): shapes that hold their values and report a world AABB; no solver.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public Collider() { PhysicsWorld.Hook(); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get { return material; } set { material = value; } }

        public Rigidbody attachedRigidbody { get { return gameObject != null ? GetComponentInParent<Rigidbody>() : null; } }

        // Shape in local space: a box given by its center and size (before the transform's scale).
        internal virtual void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.one;
        }

        // World-space axis-aligned box around the shape, from the transform's position, rotation and lossyScale.
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds()
        {
            Vector3 c, s;
            LocalBox(out c, out s);
            Transform t = transform;
            Vector3 ext = Physics.OrientedExtents(Vector3.Scale(s * 0.5f, t.lossyScale), t.rotation);
            return new Bounds(t.TransformPoint(c), ext * 2f);
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        public virtual Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Physics.RayAgainst(this, bounds, ray, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }

        // Exact for the (rotated, scaled) box.
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = t.InverseTransformPoint(position) - center;
            Vector3 h = size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return t.TransformPoint(local + center);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        // The sphere scales with the largest axis of the transform's scale.
        internal float WorldRadius()
        {
            Vector3 ls = transform.lossyScale;
            return radius * Math.Max(Math.Abs(ls.x), Math.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
        }

        internal override Bounds WorldBounds()
        {
            float d = 2f * WorldRadius();
            return new Bounds(transform.TransformPoint(center), new Vector3(d, d, d));
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            float r = WorldRadius();
            Vector3 c = transform.TransformPoint(center);
            Vector3 d = position - c;
            if (d.magnitude <= r) return position;
            return c + d.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        // 0 = X axis, 1 = Y axis, 2 = Z axis.
        public int direction { get; set; } = 1;

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            float d = 2f * radius;
            s = new Vector3(d, d, d);
            s[Mathf.Clamp(direction, 0, 2)] = Math.Max(height, d);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // The mesh's bounds, or a unit box when there is no mesh.
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            if (sharedMesh != null) { c = sharedMesh.bounds.center; s = sharedMesh.bounds.size; }
            else { c = Vector3.zero; s = Vector3.one; }
        }
    }

    // Holds its settings; the suspension and tyres are not simulated.
    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }

        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            float d = 2f * radius;
            s = new Vector3(d, d, d);
        }

        // True when something solid (not this wheel's own body) lies within radius + suspensionDistance below the wheel centre.
        public bool isGrounded
        {
            get
            {
                Vector3 origin = transform.TransformPoint(center);
                Rigidbody own = attachedRigidbody;
                foreach (var h in Physics.RaycastAll(origin, -transform.up, radius + suspensionDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                {
                    if (h.collider == this || h.collider is WheelCollider) continue;
                    if (own != null && h.collider.attachedRigidbody == own) continue;
                    return true;
                }
                return false;
            }
        }

        // The wheel's pose is its transform's pose (no suspension travel is simulated).
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            quat = transform.rotation;
        }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
    }
}
