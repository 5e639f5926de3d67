/*
 * Runs a quest step that is completed by dropping draggable scene objects onto a target object.
 * RunStep finds every UserInputDragInteractiveObject whose id equals ObjectToDrop. For completed
 * data it disables them and completes; otherwise it enables them and subscribes
 * DroppableObjectOnDropped to their Dropped events. The handler counts only drops whose target has
 * the ObjectToDropOn id. At NumberOfDropsToCompleteStep it disables both objects of that drop,
 * marks the data completed and completes the observable.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class DroopInteractableStep : QuestStepData
    {
        public SceneInteractiveObjects ObjectToDrop { get; set; }
        public SceneInteractiveObjects ObjectToDropOn { get; set; }
        public int NumberOfDropsToCompleteStep;
    }

    public class DropInteractableStepLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;
        private DroopInteractableStep _data;
        /// <summary>
        /// Count of accepted drops; it is not reset between subscriptions of the same instance.
        /// </summary>
        private int _numberOfDrops;

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as DroopInteractableStep;
        }

        public void OnInjected() { }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                _observer = obs;
                var objectsToInteract =
                    UnityEngine.Object.FindObjectsOfType<UserInputDragInteractiveObject>()
                        .Where(io => io.InteractiveObjectId == _data.ObjectToDrop).ToList();
                foreach (var io in objectsToInteract)
                {
                    // OnCompleted is called inside this loop, so completed data still relies on at
                    // least one matching object being found.
                    if (_data.IsCompleted)
                    {
                        io.Disable();
                        obs.OnCompleted();
                    }
                    else
                    {
                        io.Enable();
                        io.Dropped += DroppableObjectOnDropped;
                    }
                }
                // The drop handlers are removed when the step completes or is disposed.
                return Disposable.Create(() => { foreach (var io in objectsToInteract) io.Dropped -= DroppableObjectOnDropped; });
            });
        }

        /// <summary>
        /// Example: with NumberOfDropsToCompleteStep 3, the third drop onto the target completes
        /// the step; a value of 0 or less completes on the first accepted drop.
        /// </summary>
        private void DroppableObjectOnDropped(UserInputInteractiveObject droppedObject, UserInputInteractiveObject droppedOn)
        {
            // Only drops onto ObjectToDropOn are counted, and the step completes on the one that
            // reaches NumberOfDropsToCompleteStep.
            if (droppedOn.InteractiveObjectId == _data.ObjectToDropOn && ++_numberOfDrops >= _data.NumberOfDropsToCompleteStep)
            {
                // Only the object of the completing drop and its target are disabled; other
                // matching objects keep their state.
                droppedObject.Disable();
                droppedOn.Disable();
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
        }
    }
}
