/*
 * Sets whether scene objects with a given id accept interaction, as a quest step that finishes at
 * once. RunStep finds every UserInputInteractiveObject with the configured id and calls
 * EnableInteraction or DisableInteraction on each, as IsEnabled says. It then marks the data
 * completed and completes.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class EnableInteractableObjectTriggerStep : QuestStepData
    {
        public SceneInteractiveObjects InteractableObjectId { get; set; }
        /// <summary>
        /// When true, completed data skips the change; when false, the change is applied again on
        /// every run.
        /// </summary>
        public bool SkipIfCompleted;
        public bool IsEnabled { get; set; }
    }

    public class EnableInteractableObjectTriggerStepLogic : IDependent, IQuestStep
    {
        private EnableInteractableObjectTriggerStep _data;

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as EnableInteractableObjectTriggerStep;
        }

        public void OnInjected() { }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                // Both flags must be set to skip; completed data without SkipIfCompleted runs the
                // loop again.
                if (_data.IsCompleted && _data.SkipIfCompleted)
                {
                    obs.OnCompleted();
                }
                else
                {
                    // Finding no matching object is not an error: the loop does nothing and the
                    // step still completes.
                    var triggers = UnityEngine.Object.FindObjectsOfType<UserInputInteractiveObject>().Where(o => o.InteractiveObjectId == _data.InteractableObjectId);
                    foreach (var trigger in triggers)
                    {
                        if (_data.IsEnabled)
                        {
                            trigger.EnableInteraction();
                        }
                        else
                        {
                            trigger.DisableInteraction();
                        }
                    }
                    _data.IsCompleted = true;
                    obs.OnCompleted();
                }
                return Disposable.Empty;
            });
        }
    }
}
