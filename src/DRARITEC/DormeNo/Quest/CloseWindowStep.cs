/*
 * Closes a named UI window as a quest step that finishes at once. If the data is already
 * completed, RunStep only completes. Otherwise it asks the injected BaseUiController to close
 * WindowName, marks the data completed and completes.
 */
using System;
using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class CloseWindowStep : QuestStepData
    {
        public string WindowName;
    }

    public class CloseWindowStepLogic : IDependent, IQuestStep
    {
        private CloseWindowStep _data;

        [Dependency]
        public BaseUiController UiController { get; set; }

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as CloseWindowStep;
        }

        public void OnInjected() { }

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
                    // The window is closed only on the first run; completed data skips this call.
                    UiController.CloseWindow(_data.WindowName);
                    _data.IsCompleted = true;
                    obs.OnCompleted();
                }
                return Disposable.Empty;
            });
        }
    }
}
