/*
 * Runs a quest step that waits for the player to click scene objects whose id matches the step
 * data. Init stores the data, and RunStep, on subscription, finds the matching objects, enables
 * them and subscribes InteractiveObject_Interacted to each. That handler counts clicks across all
 * matched objects. Once the count reaches the target, it marks the data completed and completes
 * the observer kept from RunStep. ObjectOnDestroying drops an object from the list when a
 * SelfDestroy on it reports destruction. Init must run before subscription, since RunStep reads
 * _data.
 */
using System.Collections.Generic;
using System.Linq;
using DRARITEC.DormeNo.View;
using DRARITEC.UI;
using UniRx;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class ClickInteractableStepLogic : IDependent, IQuestStep
    {
        /// <summary>
        /// Target click count, recomputed on each subscription; clicks on different matching
        /// objects all add toward this one number.
        /// </summary>
        private int _numberToComplete;
        private IObserver<Unit> _observer;
        private List<UserInputClickInteractiveObject> _clickInteractiveObjects;
        /// <summary>
        /// Total clicks counted so far across all matched objects; RunStep does not reset it.
        /// </summary>
        private int _interactionsCounter;

        [Dependency]
        public BaseUiController UiController { get; set; }
        [Dependency]
        public LocationView LocationView { get; set; }

        private ClickInteractableStep _data;

        public void OnInjected() { }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                // The scene search runs at subscription time, so only objects present then take
                // part in the step.
                _clickInteractiveObjects = UnityEngine.Object.FindObjectsOfType<UserInputClickInteractiveObject>().Where(io => io.InteractiveObjectId == _data.InteractableObjectId).ToList();
                // A NumberToComplete of 0 or less falls back to the number of matching objects:
                // with 3 objects found, 3 clicks complete the step.
                _numberToComplete = _data.NumberToComplete > 0 ? _data.NumberToComplete : _clickInteractiveObjects.Count; 
                _observer = obs;
                // A step already done restores the end state (objects hidden and made
                // non-interactive if configured) and finishes without waiting for input, as does
                // a step with nothing to click.
                if (_data.IsCompleted || _numberToComplete == 0)
                {
                    if (_data.DisableAfterInteraction)
                    {
                        foreach (var io in _clickInteractiveObjects)
                        {
                            io.Disable();
                            io.DisableInteraction();
                        }
                    }
                    obs.OnCompleted();
                }
                else
                {
                    foreach (var io in _clickInteractiveObjects)
                    {
                        io.Enable();
                        io.EnableInteraction();
                        io.Interacted += InteractiveObject_Interacted;

                        // Only objects with a SelfDestroy on themselves or a child are watched for
                        // destruction; the rest stay in the list for the whole step.
                        var destroyableObject = io.GetComponentInChildren<SelfDestroy>();
                        if (destroyableObject != null)
                        {
                            destroyableObject.Destroying += ObjectOnDestroying;
                        }
                    }
                }
                
                return Disposable.Empty;
            });
        }

        private void ObjectOnDestroying(SelfDestroy destroyingObject)
        {
            // The handler unsubscribes itself first, so it runs once per destroyed object.
            destroyingObject.Destroying -= ObjectOnDestroying;
            var interactiveObject = destroyingObject.GetComponent<UserInputClickInteractiveObject>();
            if (interactiveObject != null)
            {
                interactiveObject.Interacted -= InteractiveObject_Interacted;
                // Removing the object keeps the completion loop below from disabling or
                // unsubscribing an object that is being destroyed.
                _clickInteractiveObjects.Remove(interactiveObject);
            }
        }

        private void InteractiveObject_Interacted()
        {
            _interactionsCounter++;
            // With a target of 2, the second click on any matching object completes the step,
            // whether it hits the same object twice or two different ones.
            if (_interactionsCounter >= _numberToComplete)
            {
                // Every remaining object is unsubscribed at completion, so later clicks no longer
                // count.
                foreach (var io in _clickInteractiveObjects)
                {
                    io.Interacted -= InteractiveObject_Interacted;
                    if (_data.DisableAfterInteraction)
                    {
                        io.Disable();
                        io.DisableInteraction();
                    }
                }
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
        }

        public void Init(QuestStepData data)
        {
            // Data of any other type leaves _data null.
            _data = data as ClickInteractableStep;
        }

        public QuestStepData Data => _data;
    }
}
