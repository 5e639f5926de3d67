/*
 * Quest step that moves and rotates every scene VisualObject whose InteractiveObjectId equals
 * ObjectToChange. The logic class ChangeObjectParentStepLogic receives its data through Init, then
 * acts when RunStep's observable is subscribed and completes without emitting a value. The data's
 * IsCompleted flag decides both whether the step is skipped and whether a state save happens.
 */
namespace DRARITEC.DormeNo.Quest
{
    using UniRx;
    using UnityDI;
    using UnityEngine;
    using System;
    using System.Linq;
    using Newtonsoft.Json;

    public class ChangeObjectTransformStep : QuestStepData
    {
        public SceneInteractiveObjects ObjectToChange;
        public Vector3 NewPosition;
        public Vector3 NewEulerAngles;
        /// <summary>
        /// Defaults to true, so a step already completed is skipped unless the data turns this off.
        /// </summary>
        public bool SkipIfCompleted = true;

        /// <summary>
        /// JsonIgnore keeps this constant id out of the serialized step data.
        /// </summary>
        [JsonIgnore]
        public string StepId { get { return "ChangeObjectTransformStep"; } }
    }

    public class ChangeObjectParentStepLogic : IDependent, IQuestStep
    {
        ChangeObjectTransformStep _data;

        public QuestStepData Data { get { return _data; } }

        public void Init(QuestStepData data)
        {
            _data = data as ChangeObjectTransformStep;
        }

        public void OnInjected()
        {
        }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                // Completes at once without touching the scene.
                if(_data.IsCompleted && _data.SkipIfCompleted)
                {
                    obs.OnCompleted();
                }
                else
                {
                    // FindObjectsOfType returns only active loaded objects, so inactive matches
                    // are not moved.
                    var objectsToChange = UnityEngine.Object.FindObjectsOfType<VisualObject>()
                            .Where(io => io.InteractiveObjectId == _data.ObjectToChange);
                    // OnCompleted is signalled once every match has moved, also when nothing
                    // matches.
                    foreach (var objectToChange in objectsToChange)
                    {
                        objectToChange.transform.position = _data.NewPosition;
                        objectToChange.transform.eulerAngles = _data.NewEulerAngles;
                        // Only the first match calls SaveState, because IsCompleted flips on it;
                        // when an already completed step runs again, nothing is saved.
                        if (!_data.IsCompleted)
                        {
                            _data.IsCompleted = true;
                            objectToChange.SaveState();
                        }
                    }
                    obs.OnCompleted();
                }

                return Disposable.Empty;
            });
        }
    }
}
