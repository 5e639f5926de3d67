/*
 * Runs a quest step that completes when three scene objects are clicked in a set order. RunStep
 * finds exactly one UserInputClickInteractiveObject for each configured id and subscribes a
 * handler to each. The handlers share three flags. A click on the first object arms the sequence,
 * and the second counts only after the first. The third either completes the step, when both
 * earlier flags are set, or clears all flags. The returned disposable unsubscribes the three
 * handlers.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class OrderedClickInteractableStep : QuestStepData
    {
        [JsonIgnore]
        public string StepId => "OrderedClickInteractableStep";
        public SceneInteractiveObjects InteractableObject1 { get; set; }
        public SceneInteractiveObjects InteractableObject2 { get; set; }
        public SceneInteractiveObjects InteractableObject3 { get; set; }
    }

    public class OrderedClickInteractableStepLogic : IDependent, IQuestStep
    {
        private OrderedClickInteractableStep _data;
        /// <summary>
        /// Sequence flags shared by the three handlers; they persist between clicks, and only the
        /// third handler clears them.
        /// </summary>
        private bool _isIo1Interacted;
        private bool _isIo2Interacted;
        private bool _isIo3Interacted;
        private IObserver<Unit> _observer;

        public void Init(QuestStepData data)
        {
            _data = data as OrderedClickInteractableStep;
        }

        public QuestStepData Data => _data;

        public void OnInjected()
        {
        }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                if (_data.IsCompleted)
                {
                    obs.OnCompleted();
                }
                else
                {
                    _observer = obs;
                    // Single throws if no object or more than one has the id, so each id must
                    // match exactly one object in the scene.
                    var io1 = UnityEngine.Object.FindObjectsOfType<UserInputClickInteractiveObject>()
                        .Single(io => io.InteractiveObjectId == _data.InteractableObject1);
                    var io2 = UnityEngine.Object.FindObjectsOfType<UserInputClickInteractiveObject>()
                        .Single(io => io.InteractiveObjectId == _data.InteractableObject2);
                    var io3 = UnityEngine.Object.FindObjectsOfType<UserInputClickInteractiveObject>()
                        .Single(io => io.InteractiveObjectId == _data.InteractableObject3);
                    io1.Interacted += Io1_Interacted;
                    io2.Interacted += Io2_Interacted;
                    io3.Interacted += Io3_Interacted;
                    // The click handlers are removed when the step completes or is disposed.
                    return Disposable.Create(() =>
                    {
                        io1.Interacted -= Io1_Interacted;
                        io2.Interacted -= Io2_Interacted;
                        io3.Interacted -= Io3_Interacted;
                    });
                }
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Clicking the first object again after the second leaves the second flag set, so clicks
        /// 1, 2, 1, 3 still complete the step.
        /// </summary>
        private void Io1_Interacted()
        {
            _isIo1Interacted = true;
        }

        /// <summary>
        /// A click on the second object before the first is ignored and resets nothing.
        /// </summary>
        private void Io2_Interacted()
        {
            if (_isIo1Interacted)
            {
                _isIo2Interacted = true;
            }
        }

        private void Io3_Interacted()
        {
            // Example: clicks 1, 3 clear the flags, so the player must start again with 1; clicks
            // 2, 1, 2, 3 complete, because the first 2 was ignored.
            if (_isIo1Interacted && _isIo2Interacted)
            {
                _isIo3Interacted = true;
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
            else
            {
                _isIo1Interacted = _isIo2Interacted = _isIo3Interacted = false;
            }
        }
    }
}
