using System;
using System.Collections;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.AI;

namespace DRARITEC.Interactivity.Character
{
    /// <summary>
    /// An object that walks over the navmesh with its NavMeshAgent; TargetReached is raised on arrival.
    /// </summary>
    public class NavmeshMovingObject : SceneObject
    {
        private const float ReachDistance = 0.1f;

        public NavMeshAgent NawMeshAgent { get; private set; }

        public event Action TargetReached;

        public override void Awake()
        {
            base.Awake();
            NawMeshAgent = GetComponent<NavMeshAgent>();
        }

        public void MoveToPosition(Vector3 position)
        {
            NawMeshAgent.SetDestination(position);
            StartCoroutine(WaitForTarget(position));
        }

        // Ends without the event when the path is dropped (ResetPath) before arrival.
        private IEnumerator WaitForTarget(Vector3 position)
        {
            while (NawMeshAgent.hasPath && !IsAt(position))
            {
                yield return null;
            }

            if (IsAt(position) && TargetReached != null)
                TargetReached();
        }

        private bool IsAt(Vector3 position)
        {
            return Vector3.Distance(transform.position, position) <= Mathf.Max(ReachDistance, NawMeshAgent.stoppingDistance);
        }
    }
}
