/*
 * Opens the window named by the step data and, when it is a CustomContentWindow, fills it with the
 * data's content. The step completes only when that window fires Closed. A step already marked
 * completed finishes at once without opening anything.
 */
using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    /// This step opens a new UI and waits until the player closes it
    /// </summary>
    public class UiActionStepLogic : IDependent, IQuestStep
    {
        private UiActionStep _data;

        [Dependency]
        public BaseUiController UiController
        {
            get;
            set;
        }


        public QuestStepData Data {
            get {
                return _data;
            }
        }

        public void OnInjected ()
        {
        }

        public IObservable<Unit> RunStep ()
        {
            return Observable.Create<Unit> (obs => {
                if (_data.IsCompleted) {
                    obs.OnCompleted ();
                } else {
                    var window = UiController.OpenWindow (_data.WindowName);
                    var customWindow = window as CustomContentWindow;
                    if (customWindow != null) {
                        customWindow.SetContent (_data.WindowContent);
                    }

                    // IsCompleted is set before the observer finishes, so a later RunStep on the
                    // same data skips the window.
                    window.Closed += w => {
                        _data.IsCompleted = true;
                        obs.OnCompleted ();
                    };
                }

                return Disposable.Empty;
            });
        }

        public void Init (QuestStepData data)
        {
            _data = data as UiActionStep;
        }
    }
}
