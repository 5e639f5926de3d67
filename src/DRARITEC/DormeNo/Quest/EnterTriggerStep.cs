/*
 * Runs a quest step that completes when something enters a scene zone with the configured id.
 * RunStep collects every matching SceneInteractiveZone and subscribes one shared callback to their
 * Entered events. The callback marks the data completed and completes the observer captured in the
 * closure. The returned disposable unsubscribes that callback from each zone.
 */
using System;
using System.Linq;
using DRARITEC.DormeNo.View;
using Newtonsoft.Json;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class EnterTriggerStep : QuestStepData
    {
        /// <summary>
        /// StepId is a fixed name kept out of JSON, so it is not written with the step data.
        /// </summary>
        [JsonIgnore]
        public string StepId {
            get { return "EnterTriggerStep"; }
        }

        public SceneInteractiveObjects InteractableZoneId;
    }

    public class EnterTriggerStepLogic : IDependent, IQuestStep
    {
        [Dependency]
        public LocationView LocationView { get; set; }

        private EnterTriggerStep _data;

        public void Init(QuestStepData data)
        {
            _data = data as EnterTriggerStep;

        }

        public QuestStepData Data => _data;

        public void OnInjected() {}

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
                    // ToList fixes the set of zones, so the disposal below unsubscribes from
                    // exactly the zones subscribed here.
                    var sceneInteractiveZones = UnityEngine.Object.FindObjectsOfType<SceneInteractiveZone>()
                        .Where(io => io.InteractiveObjectId == _data.InteractableZoneId).ToList();
                    // One delegate instance is shared, so each -= in the disposal matches its +=.
                    Action entered = () =>
                    {
                        _data.IsCompleted = true;
                        obs.OnCompleted();
                    };
                    foreach (var sceneInteractiveZone in sceneInteractiveZones)
                    {
                        // Any one matching zone completes the step; the handlers are removed when
                        // the step completes or is disposed.
                        sceneInteractiveZone.Entered += entered;
                    }
                    return Disposable.Create(() => sceneInteractiveZones.ForEach(z => z.Entered -= entered));
                }

                // Reached only for completed data, which has no handlers to remove.
                return Disposable.Empty;
            });
        }
    }
}
