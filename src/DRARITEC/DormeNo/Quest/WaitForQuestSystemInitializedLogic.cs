/*
 * Completes a step on the quest system's next QuestSystemInitialized event. The handler detaches
 * itself on the first call, so later raises do nothing here. An initialization that happened
 * before RunStep subscribed is not seen and leaves the step waiting.
 */
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForQuestSystemInitializedLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;
        private WaitForQuestSystemInitialized _data;

        [Dependency]
        public QuestSystem QuestSystem
        {
            get;
            set;
        }

        public QuestStepData Data
        {
            get
            {
                return _data;
            }
        }

        public void Init(QuestStepData data)
        {
            _data = data as WaitForQuestSystemInitialized;
        }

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
                    _observer = obs;

                    QuestSystem.QuestSystemInitialized += QuestSystemOnQuestSystemInitialized;
                }

                return Disposable.Empty;
            });
        }

        private void QuestSystemOnQuestSystemInitialized()
        {
            QuestSystem.QuestSystemInitialized -= QuestSystemOnQuestSystemInitialized;

            // Setting IsCompleted first lets a later RunStep on this data finish without
            // subscribing.
            _data.IsCompleted = true;
            _observer.OnCompleted();
        }
    }
}
