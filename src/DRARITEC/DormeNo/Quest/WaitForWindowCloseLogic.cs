/*
 * Completes a step when the window named in the data is closed. RunStep looks the window up among
 * the open ones. If it is not open the step completes at once; otherwise a handler goes on that
 * window's own Closed event.
 */
using DRARITEC.DormeNo.Quest;
using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    /// This quest just awaits windows closing
    /// </summary>
    public class WaitForWindowCloseLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;

        [Dependency]
        public BaseUiController UiController {
            get;
            set;
        }

        #region IQuestStep implementation

        private WaitForWindowClose _data;

        public void Init (QuestStepData data)
        {
            _data = data as WaitForWindowClose;
        }

        #endregion

        public QuestStepData Data {
            get {
                return _data;
            }
        }

        #region IDependent implementation
        public void OnInjected ()
        {
        }

        public IObservable<Unit> RunStep ()
        {
            return Observable.Create<Unit> (obs => {
                if (_data.IsCompleted) {
                    obs.OnCompleted ();
                }  else {
                    _observer = obs;
                    var window = UiController.GetOpenedWindowByName(_data.WindowName);
                    // A missing window is treated as already closed.
                    if (window == null) {
                        _data.IsCompleted = true;
                        obs.OnCompleted ();
                    } else {
                        window.Closed += UiController_WindowClosed;
                    }
                }

                return Disposable.Empty;
            });
        }

        private void UiController_WindowClosed (Window window)
        {
            // The name check is a substring test on the Unity object name; a window whose name
            // does not contain WindowName leaves the handler attached and the step waiting.
            if (window.name.Contains(_data.WindowName)) {
                window.Closed -= UiController_WindowClosed;
                _data.IsCompleted = true;
                _observer.OnCompleted ();
            }
        }

        #endregion
    }
}
