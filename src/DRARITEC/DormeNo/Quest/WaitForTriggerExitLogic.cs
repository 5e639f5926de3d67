/*
 * Completes a step when the WorldInteractiveObject whose Id matches WorldObjectId raises
 * TriggerExited. The object is found once when RunStep is subscribed; if none matches, no handler
 * is attached and the step stays incomplete.
 */
using UniRx;
using UnityDI;
using System.Linq;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForTriggerExitLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;
        private WaitForTriggerExit _data;

        public QuestStepData Data {
            get {
                return _data;
            }
        }

        public void Init (QuestStepData data)
        {
            _data = data as WaitForTriggerExit;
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
                } else {
                    _observer = obs;

                    var worldInteractiveObjects = UnityEngine.Object.FindObjectsOfType<WorldInteractiveObject>();
                    // Only the first match is watched when several objects share the Id.
                    var myInteractiveObject = worldInteractiveObjects.FirstOrDefault(w => w.Id == _data.WorldObjectId);
                    if (myInteractiveObject != null) {
                        myInteractiveObject.TriggerExited += WorldInteractiveObjectOnTriggerExited;
                    }
                }

                return Disposable.Empty;
            });
        }

        private void WorldInteractiveObjectOnTriggerExited(WorldInteractiveObject worldInteractiveObject) {
            // Detaches from the object that raised the event, which is the one subscribed in
            // RunStep, so a second exit does nothing.
            worldInteractiveObject.TriggerExited -= WorldInteractiveObjectOnTriggerExited;

            _data.IsCompleted = true;
            _observer.OnCompleted();
        }

        #endregion
        
    }
}
