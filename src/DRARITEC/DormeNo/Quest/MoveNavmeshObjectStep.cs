/*
 * Moves a navmesh-driven scene object to a stored position as a quest step. RunStep finds the
 * first UserInputClickInteractiveObject with the configured id and takes its NavmeshMovingObject.
 * For completed data it places the object at MoveToPosition directly. Otherwise it asks the object
 * to walk there and completes on TargetReached. In both cases the agent ends disabled and any
 * child NavMeshObstacle is enabled, so the parked object acts as an obstacle.
 */
using System;
using System.Linq;
using DRARITEC.Interactivity.Character;
using UniRx;
using UnityEngine;
using UnityEngine.AI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class MoveNavmeshObjectStep : QuestStepData
    {
        public SceneInteractiveObjects InteractableObjectId { get; set; }
        /// <summary>
        /// World position used both as the walk target and as the placement for completed data.
        /// </summary>
        public Vector3 MoveToPosition { get; set; }
    }

    public class MoveNavmeshObjectStepLogic : IQuestStep
    {
        private MoveNavmeshObjectStep _data;

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as MoveNavmeshObjectStep;
        }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                var navmeshObj =
                    UnityEngine.Object.FindObjectsOfType<UserInputClickInteractiveObject>()
                        .First(io => io.InteractiveObjectId == _data.InteractableObjectId);
                var navmeshComp = navmeshObj.GetComponent<NavmeshMovingObject>();
                if (navmeshComp != null)
                {
                    navmeshComp.NawMeshAgent.enabled = true;
                    if (_data.IsCompleted)
                    {
                        // The agent is turned off before the transform is set, so the position
                        // comes directly from MoveToPosition rather than from agent movement.
                        navmeshComp.NawMeshAgent.enabled = false;
                        var obstacle = navmeshComp.GetComponentInChildren<NavMeshObstacle>();
                        if (obstacle != null)
                        {
                            obstacle.enabled = true;
                        }
                        navmeshComp.transform.position = _data.MoveToPosition;
                        // Only the completed path sets a rotation, facing world -Z.
                        navmeshComp.transform.rotation = Quaternion.LookRotation(Vector3.back);
                        obs.OnCompleted();
                    }
                    else
                    {
                        // The handler is attached before MoveToPosition is called, so an arrival
                        // reported during that call is still caught.
                        navmeshComp.TargetReached += () =>
                        {
                            navmeshComp.NawMeshAgent.enabled = false;
                            var obstacle = navmeshComp.GetComponentInChildren<NavMeshObstacle>();
                            if (obstacle != null)
                            {
                                obstacle.enabled = true;
                            }
                            _data.IsCompleted = true;
                            obs.OnCompleted();
                        };

                        navmeshComp.MoveToPosition(_data.MoveToPosition);
                    }
                }
                return Disposable.Empty;
            });
        }
    }
}
