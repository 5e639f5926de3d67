/*
 * Completes a step when the UI controller opens an interface whose object name contains
 * InterfaceName. Only openings after RunStep subscribes are seen; an interface already open does
 * not count.
 */
using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForInterfaceIsLoadedLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;

        private WaitForInterfaceIsLoaded _data;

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

        public void Init (QuestStepData data)
        {
            _data = data as WaitForInterfaceIsLoaded;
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

                    UiController.InterfaceOpened += UiControllerOnInterfaceLoaded;
                }

                return Disposable.Empty;
            });
        }

        private void UiControllerOnInterfaceLoaded(Interface iface)
        {
            // Substring match on the Unity object name, so a longer name containing InterfaceName
            // still matches. Non-matching interfaces leave the handler attached.
            if (iface.name.Contains(_data.InterfaceName)) {
                UiController.InterfaceOpened -= UiControllerOnInterfaceLoaded;

                // Setting the flag before completing lets a rerun on the same data finish at once.
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
        }
    }
}
