using UniRx;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    /// The logic of one quest step: it is given its data, and RunStep completes once the step is done.
    /// </summary>
    public interface IQuestStep
    {
        QuestStepData Data { get; }

        void Init(QuestStepData data);

        IObservable<Unit> RunStep();
    }
}
