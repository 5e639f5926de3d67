/*
 * Shows or hides every VisualObject with a configured id, as a quest step that finishes at once.
 * RunStep skips the work only when the data is both completed and marked SkipIfCompleted.
 * Otherwise it calls Enable or Disable on each match as IsEnabled says, marks the data completed
 * and completes.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class EnableVisualObjectStep : QuestStepData
    {
        public SceneInteractiveObjects InteractableObjectId { get; set; }
        public bool SkipIfCompleted;
        public bool IsEnabled { get; set; }
    }

    public class EnableVisualObjectStepLogic : IDependent, IQuestStep
    {
        private EnableVisualObjectStep _data;

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as EnableVisualObjectStep;
        }

        public void OnInjected() { }

        public IObservable<Unit> RunStep()
        {
            return Observable.Create<Unit>(obs =>
            {
                if (_data.IsCompleted && _data.SkipIfCompleted)
                {
                    obs.OnCompleted();
                }
                else
                {
                    // Where is lazy, so the scene search runs in the foreach below; with no match
                    // the step still completes.
                    var visualObjects = UnityEngine.Object.FindObjectsOfType<VisualObject>().Where(o => o.InteractiveObjectId == _data.InteractableObjectId);
                    foreach (var visObject in visualObjects)
                    {
                        if (_data.IsEnabled)
                        {
                            visObject.Enable();
                        }
                        else
                        {
                            visObject.Disable();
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
