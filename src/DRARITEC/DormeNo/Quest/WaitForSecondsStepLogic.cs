/*
 * Completes a step after SecondsToWait seconds using a UniRx timer. The timer subscription is held
 * in a CompositeDisposable that the completion callback clears.
 */
using UniRx;
using UnityDI;
using System;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForSecondsStepLogic : IDependent, IQuestStep
    {
        private CompositeDisposable _disposable;
        private WaitForSecondsStep _data;

        public QuestStepData Data {
            get {
                return _data;
            }
        }

        public void Init (QuestStepData data)
        {
            _data = data as WaitForSecondsStep;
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
                    _disposable = new CompositeDisposable ();
                    // Timer emits once and then completes, which runs DoOnCompleted. Example:
                    // SecondsToWait 2.5 completes the step 2.5 s after RunStep is subscribed.
                    Observable.Timer(TimeSpan.FromSeconds(_data.SecondsToWait)).DoOnCompleted(() => {
                        _data.IsCompleted = true;
                        obs.OnCompleted ();

                        _disposable.Clear ();
                    }).Subscribe().AddTo(_disposable);
                }

                // Disposing the step's subscription does not stop the timer.
                return Disposable.Empty;
            });
        }

        #endregion

    }
}
