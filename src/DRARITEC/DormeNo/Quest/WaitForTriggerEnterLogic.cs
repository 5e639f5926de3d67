/*
 * Completes a step when something enters the trigger collider of the SceneInteractiveZone whose
 * InteractiveObjectId matches the step data. The zone is looked up once when RunStep is
 * subscribed. The UniRx trigger subscription becomes the step's own disposable.
 */
using System.Linq;
using UniRx;
using UnityDI;
using UnityEngine;
using UniRx.Triggers;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForTriggerEnterLogic : IDependent, IQuestStep
    {
        private WaitForTriggerEnter _data;

        public QuestStepData Data
        {
            get
            {
                return _data;
            }
        }

        public void Init(QuestStepData data)
        {
            _data = data as WaitForTriggerEnter;
        }

        #region IDependent implementation
        public void OnInjected()
        {
        }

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
                    // The scene is searched once per run; zones created after this point are not
                    // found.
                    var sceneInteractiveObjects = UnityEngine.Object.FindObjectsOfType<SceneInteractiveZone>();

                    // With several zones sharing the id, only the first one found is watched.
                    var myInteractiveObject = sceneInteractiveObjects.FirstOrDefault(w => w.InteractiveObjectId == _data.InteractiveObjectId);
                    // Without a matching zone the step returns an empty disposable and never
                    // completes.
                    if (myInteractiveObject != null)
                    {
                        var collider = myInteractiveObject.GetComponent<Collider>();
                        // Any collider entering counts. The subscription is disposed when the step
                        // completes or is disposed.
                        return collider.OnTriggerEnterAsObservable().Subscribe(other =>
                        {
                            _data.IsCompleted = true;
                            obs.OnCompleted();
                        });
                    }
                }

                return Disposable.Empty;
            });
        }

        #endregion

    }
}
