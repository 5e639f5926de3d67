// Stand-in for UnityEngine.AI's NavMesh, NavMeshAgent and NavMeshObstacle (Unity itself can't be had here).
// The NavMesh is walkable everywhere: samples return the point asked, rays are never blocked, paths are the straight
// line. An agent with a destination moves its transform straight toward it at 3.5 units/s every frame.

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// maxDistance and areaMask are ignored and true is always returned, where Unity gives
        /// false when no NavMesh lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up };
            return true;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.up };
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent()
        {
            Engine.Update += () => { foreach (var a in Object.FindObjectsOfType<NavMeshAgent>()) a.Step(Time.deltaTime); };
        }

        Vector3 _destination;
        const float Speed = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
            hasPath = true;
            return true;
        }

        public void Stop() => isStopped = true;
        public void ResetPath() => hasPath = false;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        void OnDisable() { isStopped = false; ResetPath(); }

        /// <summary>
        /// There is no acceleration or angular speed here, so the agent moves at full speed from
        /// its first frame and faces its flat heading at once; Unity's agent speeds up and turns
        /// gradually.
        /// </summary>
        void Step(float dt)
        {
            if (!isActiveAndEnabled || !hasPath || isStopped) return;
            var to = _destination - transform.position;
            var dist = to.magnitude;
            if (dist <= stoppingDistance || dist < 1e-4f || dt <= 0) return;
            var step = Mathf.Min(Speed * dt, dist - stoppingDistance);
            transform.position += to / dist * step;
            var flat = new Vector3(to.x, 0, to.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public class NavMeshObstacle : Behaviour { }
}
