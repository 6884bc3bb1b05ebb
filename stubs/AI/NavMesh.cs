// Stand-in for Unity's AI navigation module (UnityEngine.AI: NavMeshAgent, NavMesh, NavMeshPath, NavMeshObstacle)
// and the NavMeshComponents package's NavMeshSurface. There is no baked navigation mesh here: the whole world
// counts as walkable, paths are straight lines from start to target, and an agent walks straight toward its
// destination at its speed in its own Update.
using UnityEngine;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] cornerPoints = new Vector3[0];

        public Vector3[] corners { get { return (Vector3[])cornerPoints.Clone(); } }
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        internal void SetStraight(Vector3 from, Vector3 to)
        {
            cornerPoints = new[] { from, to };
            status = NavMeshPathStatus.PathComplete;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The whole world is walkable, so the nearest point on the mesh is the source itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            return SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.SetStraight(sourcePosition, targetPosition);
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class NavMeshAgent : MonoBehaviour
    {
        private NavMeshPath currentPath;
        private Vector3 moveVelocity;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public float baseOffset { get; set; }
        public int agentTypeID { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int avoidancePriority { get; set; } = 50;
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;

        // Paths are computed at once, so none is ever pending.
        public bool pathPending { get { return false; } }
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool hasPath { get { return currentPath != null; } }

        public NavMeshPath path
        {
            get { return currentPath ?? new NavMeshPath(); }
            set { SetPath(value); }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return currentPath != null ? currentPath.status : NavMeshPathStatus.PathComplete; }
        }

        public Vector3 destination
        {
            get { return currentPath != null ? Last(currentPath) : transform.position; }
            set { SetDestination(value); }
        }

        /// <summary>
        /// Unity's agent measures remainingDistance along its path and gives the next corner as
        /// steeringTarget. This stub uses the straight line to the last corner for both, so an
        /// agent given a path of several corners by SetPath heads straight for its end.
        /// </summary>
        public float remainingDistance
        {
            get { return currentPath != null ? Vector3.Distance(transform.position, Last(currentPath)) : 0f; }
        }

        public Vector3 steeringTarget { get { return destination; } }

        public Vector3 velocity
        {
            get { return moveVelocity; }
            set { moveVelocity = value; }
        }

        public Vector3 desiredVelocity
        {
            get
            {
                if (currentPath == null || isStopped || remainingDistance <= stoppingDistance)
                    return Vector3.zero;
                return (Last(currentPath) - transform.position).normalized * speed;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            currentPath = new NavMeshPath();
            currentPath.SetStraight(transform.position, target);
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path == null || path.status == NavMeshPathStatus.PathInvalid || path.cornerPoints.Length == 0)
                return false;
            currentPath = new NavMeshPath();
            currentPath.cornerPoints = (Vector3[])path.cornerPoints.Clone();
            currentPath.status = path.status;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
        }

        public void ResetPath()
        {
            currentPath = null;
            moveVelocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        private static Vector3 Last(NavMeshPath p)
        {
            return p.cornerPoints[p.cornerPoints.Length - 1];
        }

        // A disabled agent leaves the navigation mesh and loses its path.
        private void OnDisable()
        {
            ResetPath();
        }

        /// <summary>
        /// Unity's agent speeds up by its acceleration, turns at its angular speed and steers
        /// around other agents. This one moves at full speed from the first frame, snaps to face
        /// its heading and ignores avoidancePriority.
        /// </summary>
        private void Update()
        {
            moveVelocity = desiredVelocity;
            if (moveVelocity == Vector3.zero)
                return;
            Vector3 target = Last(currentPath);
            Vector3 position = transform.position;
            float step = speed * Time.deltaTime;
            float left = Vector3.Distance(position, target) - stoppingDistance;
            Vector3 next = position + moveVelocity.normalized * Mathf.Min(step, left);
            if (updatePosition)
                transform.position = next;
            if (updateRotation)
            {
                Vector3 flat = new Vector3(moveVelocity.x, 0f, moveVelocity.z);
                if (flat.sqrMagnitude > 0f)
                    transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }

    // NavMeshComponents' surface component. Nothing is baked here, so building is a no-op.
    public class NavMeshSurface : MonoBehaviour
    {
        public void BuildNavMesh() { }
    }
}
