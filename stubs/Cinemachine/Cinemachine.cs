// Stand-in for Cinemachine 2.x (namespace Cinemachine). Virtual cameras hold their settings; the brain picks
// the live camera each LateUpdate (the enabled top-level virtual camera with the highest Priority; ties go to
// the one enabled, re-prioritised or MoveToTopOfPrioritySubqueue'd most recently), raises
// m_CameraActivatedEvent on a switch, reports IsBlending for the default blend's time, and copies the live
// camera's pose to its own transform (and its lens to its Camera). A camera's pose comes from its pipeline:
// the CinemachineComponentBase components on its GameObject (Transposer: Follow.position + m_FollowOffset;
// TrackedDolly: the point on m_Path; Composer: look at LookAt). Nothing is damped, blended or collided.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    /// <summary>
    /// Virtual cameras resolve a missing Follow or LookAt through their parent cameras. They
    /// refresh any target group before their components run in stage order. QueueStamp comes from
    /// one shared counter, bumped by OnEnable, by a changed Priority and by
    /// MoveToTopOfPrioritySubqueue.
    /// </summary>
    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
        ICinemachineCamera ParentCamera { get; }
    }

    [Serializable]
    public struct LensSettings
    {
        /// <summary>
        /// Only field of view and far clip are held; the library's LensSettings also has near clip,
        /// orthographic size, Dutch and more, none of which this brain copies.
        /// </summary>
        public float FieldOfView;
        public float FarClipPlane;

        public LensSettings(float fieldOfView, float farClipPlane)
        {
            FieldOfView = fieldOfView;
            FarClipPlane = farClipPlane;
        }
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear, Custom }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        private static int s_QueueStamp;

        public int m_Priority = 10;

        // Order among cameras of equal priority: the highest stamp is on top of its subqueue.
        internal int QueueStamp { get; private set; }

        public int Priority
        {
            get { return m_Priority; }
            set
            {
                if (value == m_Priority)
                    return;
                m_Priority = value;
                QueueStamp = ++s_QueueStamp;
            }
        }

        public string Name
        {
            get { return name; }
        }

        public GameObject VirtualCameraGameObject
        {
            get { return this == null ? null : gameObject; }
        }

        public ICinemachineCamera ParentCamera
        {
            get
            {
                Transform parent = transform.parent;
                return parent != null ? parent.GetComponent<CinemachineVirtualCameraBase>() : null;
            }
        }

        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }

        public void MoveToTopOfPrioritySubqueue()
        {
            QueueStamp = ++s_QueueStamp;
        }

        protected virtual void OnEnable()
        {
            QueueStamp = ++s_QueueStamp;
        }

        // Works out where the camera is this frame and moves its transform there.
        internal abstract void UpdatePose();

        // A camera with no target of its own uses its parent camera's.
        internal Transform ResolveLookAt()
        {
            if (LookAt != null)
                return LookAt;
            var parent = ParentCamera as CinemachineVirtualCameraBase;
            return parent != null ? parent.ResolveLookAt() : null;
        }

        internal Transform ResolveFollow()
        {
            if (Follow != null)
                return Follow;
            var parent = ParentCamera as CinemachineVirtualCameraBase;
            return parent != null ? parent.ResolveFollow() : null;
        }

        // Of the given cameras, the enabled one with the highest priority, ties going to the top of the subqueue.
        internal static CinemachineVirtualCameraBase PickLive(IEnumerable<CinemachineVirtualCameraBase> cameras)
        {
            CinemachineVirtualCameraBase best = null;
            foreach (CinemachineVirtualCameraBase cam in cameras)
            {
                if (cam == null || !cam.isActiveAndEnabled)
                    continue;
                if (best == null || cam.Priority > best.Priority
                    || (cam.Priority == best.Priority && cam.QueueStamp > best.QueueStamp))
                    best = cam;
            }
            return best;
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }

        // Changes the camera position (Body stage) or rotation (Aim stage) for this frame.
        internal virtual void MutatePose(Transform follow, Transform lookAt, ref Vector3 position, ref Quaternion rotation) { }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = new LensSettings(40f, 5000f);

        public override Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public override Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        // The pipeline is the camera's CinemachineComponentBase components, in stage order.
        public CinemachineComponentBase[] GetComponentPipeline()
        {
            // Reads the components from the virtual camera's own GameObject, whereas the library
            // keeps them on a hidden child object it creates under the camera.
            var pipeline = new List<CinemachineComponentBase>(GetComponents<CinemachineComponentBase>());
            pipeline.Sort((a, b) => a.Stage.CompareTo(b.Stage));
            return pipeline.ToArray();
        }

        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (CinemachineComponentBase component in GetComponentPipeline())
                if (component.Stage == stage)
                    return component;
            return null;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (CinemachineComponentBase component in GetComponentPipeline())
                if (component is T found)
                    return found;
            return null;
        }

        internal override void UpdatePose()
        {
            Transform follow = CinemachineTargetGroup.Refresh(ResolveFollow());
            Transform lookAt = CinemachineTargetGroup.Refresh(ResolveLookAt());
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            foreach (CinemachineComponentBase component in GetComponentPipeline())
                if (component.enabled)
                    component.MutatePose(follow, lookAt, ref position, ref rotation);
            transform.position = position;
            transform.rotation = rotation;
        }
    }

    // Shows the best of its child cameras. Shot quality is not evaluated here, so the best child is the
    // enabled one with the highest priority (ties: the most recently raised).
    public class CinemachineClearShot : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;

        public override Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public override Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public CinemachineVirtualCameraBase[] ChildCameras
        {
            get
            {
                var children = new List<CinemachineVirtualCameraBase>();
                foreach (CinemachineVirtualCameraBase cam in GetComponentsInChildren<CinemachineVirtualCameraBase>(true))
                    if (cam.transform.parent == transform)
                        children.Add(cam);
                return children.ToArray();
            }
        }

        public ICinemachineCamera LiveChild
        {
            get { return PickLive(ChildCameras); }
        }

        public bool IsLiveChild(ICinemachineCamera vcam, bool dominantChildOnly = false)
        {
            return vcam != null && vcam == LiveChild;
        }

        internal override void UpdatePose()
        {
            var live = LiveChild as CinemachineVirtualCameraBase;
            if (live == null)
                return;
            live.UpdatePose();
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
        }

        internal CinemachineVirtualCamera LiveLensSource()
        {
            var live = LiveChild;
            while (live is CinemachineClearShot shot)
                live = shot.LiveChild;
            return live as CinemachineVirtualCamera;
        }
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);

        public override CinemachineCore.Stage Stage
        {
            get { return CinemachineCore.Stage.Body; }
        }

        internal override void MutatePose(Transform follow, Transform lookAt, ref Vector3 position, ref Quaternion rotation)
        {
            // Adds the offset in world space, while the library's default binding mode turns the
            // offset with the target's heading.
            if (follow != null)
                position = follow.position + m_FollowOffset;
        }
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        public float m_ScreenX = 0.5f;
        public float m_ScreenY = 0.5f;

        public override CinemachineCore.Stage Stage
        {
            get { return CinemachineCore.Stage.Aim; }
        }

        // Points the camera straight at the target; the screen position is held but not applied.
        internal override void MutatePose(Transform follow, Transform lookAt, ref Vector3 position, ref Quaternion rotation)
        {
            if (lookAt == null)
                return;
            Vector3 direction = lookAt.position - position;
            if (direction.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(direction);
        }
    }

    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public CinemachinePathBase m_Path;
        public float m_PathPosition;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;

        public override CinemachineCore.Stage Stage
        {
            get { return CinemachineCore.Stage.Body; }
        }

        internal override void MutatePose(Transform follow, Transform lookAt, ref Vector3 position, ref Quaternion rotation)
        {
            if (m_Path != null)
                position = m_Path.EvaluatePositionAtUnit(m_PathPosition, m_PositionUnits);
        }
    }

    // Collision avoidance extension: holds its enabled state only; no obstacles are checked.
    public class CinemachineCollider : MonoBehaviour { }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        public enum PositionMode { GroupCenter, GroupAverage }
        public enum RotationMode { Manual, GroupAverage }

        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public PositionMode m_PositionMode = PositionMode.GroupCenter;
        public RotationMode m_RotationMode = RotationMode.Manual;
        public Target[] m_Targets = new Target[0];

        // If the transform is a target group, moves it to its targets first.
        internal static Transform Refresh(Transform target)
        {
            if (target == null)
                return null;
            CinemachineTargetGroup group = target.GetComponent<CinemachineTargetGroup>();
            if (group != null)
                group.UpdateTransform();
            return target;
        }

        private void LateUpdate()
        {
            UpdateTransform();
        }

        // Places the group at its targets' bounding-box centre (GroupCenter) or weighted average (GroupAverage),
        // and with RotationMode.GroupAverage turns it to their weighted average rotation.
        internal void UpdateTransform()
        {
            float totalWeight = 0f;
            Vector3 average = Vector3.zero;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            Vector4 rotationSum = Vector4.zero;
            bool any = false;
            foreach (Target t in m_Targets)
            {
                if (t.target == null || t.weight <= 0f)
                    continue;
                Vector3 p = t.target.position;
                Vector3 r = new Vector3(t.radius, t.radius, t.radius);
                min = any ? Vector3.Min(min, p - r) : p - r;
                max = any ? Vector3.Max(max, p + r) : p + r;
                any = true;
                average += p * t.weight;
                Quaternion q = t.target.rotation;
                var v = new Vector4(q.x, q.y, q.z, q.w);
                if (Vector4.Dot(v, rotationSum) < 0f)
                    v = -v;
                rotationSum += v * t.weight;
                totalWeight += t.weight;
            }
            if (!any)
                return;
            transform.position = m_PositionMode == PositionMode.GroupCenter ? (min + max) * 0.5f : average / totalWeight;
            if (m_RotationMode == RotationMode.GroupAverage && rotationSum.sqrMagnitude > 0f)
            {
                Vector4 n = rotationSum.normalized;
                transform.rotation = new Quaternion(n.x, n.y, n.z, n.w);
            }
        }
    }

    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        public abstract float PathLength { get; }

        public abstract Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units);
    }

    // A path through waypoints (local to its transform), joined here by straight segments.
    public class CinemachinePath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            /// <summary>
            /// A waypoint holds only a position here; the library's waypoint also has a tangent and
            /// a roll, and its path can be looped.
            /// </summary>
            public Vector3 position;
        }

        public Waypoint[] m_Waypoints = new Waypoint[0];

        public override float PathLength
        {
            get
            {
                float length = 0f;
                for (int i = 1; i < m_Waypoints.Length; i++)
                    length += Vector3.Distance(Point(i - 1), Point(i));
                return length;
            }
        }

        public override Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units)
        {
            if (m_Waypoints.Length == 0)
                return transform.position;
            if (units == PositionUnits.PathUnits)
            {
                float clamped = Mathf.Clamp(pos, 0f, m_Waypoints.Length - 1);
                int index = Mathf.Min((int)clamped, m_Waypoints.Length - 2);
                if (index < 0)
                    return Point(0);
                return Vector3.Lerp(Point(index), Point(index + 1), clamped - index);
            }
            float distance = units == PositionUnits.Normalized ? pos * PathLength : pos;
            distance = Mathf.Clamp(distance, 0f, PathLength);
            for (int i = 1; i < m_Waypoints.Length; i++)
            {
                float segment = Vector3.Distance(Point(i - 1), Point(i));
                if (distance <= segment && segment > 0f)
                    return Vector3.Lerp(Point(i - 1), Point(i), distance / segment);
                distance -= segment;
            }
            return Point(m_Waypoints.Length - 1);
        }

        private Vector3 Point(int index)
        {
            return transform.TransformPoint(m_Waypoints[index].position);
        }
    }

    // Moves along its path at m_Speed units per second, every Update.
    public class CinemachineDollyCart : MonoBehaviour
    {
        public CinemachinePathBase m_Path;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.Distance;
        public float m_Speed;
        public float m_Position;

        private void Update()
        {
            if (m_Path == null)
                return;
            float max = MaxUnit();
            m_Position = Mathf.Clamp(m_Position + m_Speed * Time.deltaTime, 0f, max);
            Vector3 position = m_Path.EvaluatePositionAtUnit(m_Position, m_PositionUnits);
            float step = max > 0f ? max * 0.001f : 0f;
            Vector3 ahead = m_Path.EvaluatePositionAtUnit(Mathf.Min(m_Position + step, max), m_PositionUnits);
            Vector3 behind = m_Path.EvaluatePositionAtUnit(Mathf.Max(m_Position - step, 0f), m_PositionUnits);
            transform.position = position;
            // Faces along the direction of travel, whereas the library's cart takes its rotation
            // from the path's own orientation, waypoint roll included, and wraps round a looped
            // path.
            if ((ahead - behind).sqrMagnitude > 0f)
                transform.rotation = Quaternion.LookRotation(ahead - behind);
        }

        private float MaxUnit()
        {
            switch (m_PositionUnits)
            {
                case CinemachinePathBase.PositionUnits.Normalized:
                    return 1f;
                case CinemachinePathBase.PositionUnits.Distance:
                    return m_Path.PathLength;
                default:
                    var path = m_Path as CinemachinePath;
                    return path != null ? Mathf.Max(0, path.m_Waypoints.Length - 1) : m_Path.PathLength;
            }
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }

        [Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera> { }

        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        public CinemachineBlendDefinition m_DefaultBlend =
            new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();

        private CinemachineVirtualCameraBase live;
        private float blendTimeLeft;

        // The live camera as of the brain's last update.
        public ICinemachineCamera ActiveVirtualCamera
        {
            get { return live; }
        }

        public bool IsBlending
        {
            get { return blendTimeLeft > 0f; }
        }

        private void FixedUpdate()
        {
            if (m_UpdateMethod == UpdateMethod.FixedUpdate)
                UpdateLiveCamera(Time.deltaTime);
        }

        private void LateUpdate()
        {
            // ManualUpdate never updates here, since this brain has no ManualUpdate method to call
            // as the library's does, and SmartUpdate is simply treated as LateUpdate.
            if (m_UpdateMethod != UpdateMethod.FixedUpdate && m_UpdateMethod != UpdateMethod.ManualUpdate)
                UpdateLiveCamera(Time.deltaTime);
        }

        private void UpdateLiveCamera(float deltaTime)
        {
            var topLevel = new List<CinemachineVirtualCameraBase>();
            foreach (CinemachineVirtualCameraBase cam in FindObjectsOfType<CinemachineVirtualCameraBase>())
                if (cam.ParentCamera == null)
                    topLevel.Add(cam);
            CinemachineVirtualCameraBase next = CinemachineVirtualCameraBase.PickLive(topLevel);

            blendTimeLeft = Mathf.Max(0f, blendTimeLeft - deltaTime);
            if (next != live)
            {
                CinemachineVirtualCameraBase previous = live;
                live = next;
                bool cut = previous == null || next == null || m_DefaultBlend.m_Style == CinemachineBlendDefinition.Style.Cut;
                blendTimeLeft = cut ? 0f : m_DefaultBlend.m_Time;
                if (next != null)
                    m_CameraActivatedEvent.Invoke(next, previous);
            }
            if (live == null)
                return;

            live.UpdatePose();
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;

            var lensSource = live as CinemachineVirtualCamera;
            if (live is CinemachineClearShot shot)
                lensSource = shot.LiveLensSource();
            Camera outputCamera = GetComponent<Camera>();
            if (lensSource != null && outputCamera != null)
            {
                outputCamera.fieldOfView = lensSource.m_Lens.FieldOfView;
                outputCamera.farClipPlane = lensSource.m_Lens.FarClipPlane;
            }
        }
    }
}
