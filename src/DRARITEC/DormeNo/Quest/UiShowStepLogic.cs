/*
 * Shows a window with the step's content and completes at once without waiting for the player. The
 * window is held in a static field, so it is opened only on the first run across all instances and
 * reused after that. The handlers attached here hide it whenever a mini-game loads and show it
 * again when a BaseGameplayInterface opens. They stay attached after completion, and each run adds
 * another pair.
 */
using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    public class UiShowStepLogic : IDependent, IQuestStep
    {
        private UiShowStep _data;

        [Dependency]
        public BaseUiController UiController {
            get;
            set;
        }

        public void OnInjected ()
        {
        }

        public QuestStepData Data {
            get {
                return _data;
            }
        }

        private static Window _window;

        public IObservable<Unit> RunStep ()
        {
            return Observable.Create<Unit> (obs => {
                if (_data.IsCompleted) {
                    obs.OnCompleted ();
                } else {
                    if (_window == null) {
                        _window = UiController.OpenWindow (_data.WindowName);
                    }

                    var customWindow = _window as CustomContentWindow;
                    if (customWindow != null) {
                        customWindow.SetContent (_data.WindowContent);
                    }

                    // Marked done immediately; nothing here waits for the window to close.
                    _data.IsCompleted = true;

                    UiController.MinigameLoaded += () => {
                        _window.Hide ();
                    };

                    UiController.InterfaceOpened += iface => {
                        if (iface is BaseGameplayInterface) {
                            _window.Show(false);
                        }
                    };

                    obs.OnCompleted ();
                }

                return Disposable.Empty;
            });
        }

        public void Init (QuestStepData data)
        {
            _data = data as UiShowStep;
        }
    }
}
