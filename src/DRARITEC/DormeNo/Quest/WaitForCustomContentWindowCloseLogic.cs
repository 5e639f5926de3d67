/*
 * Completes a step when a CustomContentWindow whose ContentName contains the step's
 * WindowContentName closes. If no window is open when RunStep runs, the step completes at once.
 * Otherwise it listens to every window close through the controller and checks each one.
 */
using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForCustomContentWindowCloseLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;
        private WaitForCustomContentWindowClose _data;

        [Dependency]
        public BaseUiController UiController {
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
                    _observer = obs;
                    // An empty window list is taken to mean the awaited window is already gone.
                    if (UiController.OpenedWindowsCnt == 0) {
                        _data.IsCompleted = true;
                        obs.OnCompleted ();
                    } else {
                        UiController.WindowClosed += UiControllerOnWindowClosed;
                    }
                }

                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Unsubscribes when the awaited window closes; other windows closing before it keep the
        /// step waiting.
        /// </summary>
        private void UiControllerOnWindowClosed(Window w)
        {
            var win = w as CustomContentWindow;
            // This is a substring match: a name of Intro also matches a window whose ContentName
            // is IntroPart2. Windows that are not CustomContentWindow never match.
            if (win != null && win.ContentName.Contains(_data.WindowContentName)) {
                UiController.WindowClosed -= UiControllerOnWindowClosed;
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
        }

        public void Init (QuestStepData data)
        {
            _data = data as WaitForCustomContentWindowClose;
        }
    }
}
