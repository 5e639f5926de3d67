/*
 * Runs a quest step that finishes as soon as the player starts dragging one scene object. RunStep
 * locates the first UserInputDragInteractiveObject whose id matches the data. For completed data
 * it restores the finished state; otherwise it enables the object and waits for DragStarted.
 * InteractiveObjectOnDragStarted then turns the object off, marks the data completed and completes
 * the observer saved in RunStep.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class DragInteractableStep : QuestStepData
    {
        /// <summary>
        /// Defaults to true, so graphics are hidden after the drag unless the data sets it to
        /// false.
        /// </summary>
        public bool DisableGraphicsAfterInteraction = true;
        public SceneInteractiveObjects InteractiveObject { get; set; }
    }

    public class DragInteractableStepLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;
        private DragInteractableStep _data;
        private UserInputDragInteractiveObject _interactiveObject;

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as DragInteractableStep;
        }

        public void OnInjected() { }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                // First throws InvalidOperationException when no object in the scene has the
                // configured id.
                _interactiveObject = UnityEngine.Object.FindObjectsOfType<UserInputDragInteractiveObject>().First(io => io.InteractiveObjectId == _data.InteractiveObject);
                if (_data.IsCompleted)
                {
                    if (_data.DisableGraphicsAfterInteraction)
                    {
                        _interactiveObject.Disable();
                    }
                    // Interaction is turned off whether or not the graphics are hidden.
                    _interactiveObject.DisableInteraction();
                    obs.OnCompleted();
                }
                else
                {
                    _observer = obs;
                    _interactiveObject.Enable();
                    _interactiveObject.EnableInteraction();
                    _interactiveObject.DragStarted += InteractiveObjectOnDragStarted;
                }
                return Disposable.Empty;
            });
        }


        /// <summary>
        /// Completion happens when the drag starts, not when it ends.
        /// </summary>
        private void InteractiveObjectOnDragStarted(UserInputDragInteractiveObject draggedObject)
        {
            if (_data.DisableGraphicsAfterInteraction)
            {
                draggedObject.Disable();
                _interactiveObject.Disable();
            }
            _interactiveObject.DisableInteraction();
            draggedObject.DragStarted -= InteractiveObjectOnDragStarted;
            _data.IsCompleted = true;
            _observer.OnCompleted();
        }
    }
}
