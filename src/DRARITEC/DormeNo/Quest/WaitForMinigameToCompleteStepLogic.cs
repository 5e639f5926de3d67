using DRARITEC.UI;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForMinigameToCompleteStepLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;

        private WaitForMinigameToCompleteStep _data;

        [Dependency]
        public BaseUiController UiController {
            get;
            set;
        }

        public void Init (QuestStepData data)
        {
            _data = data as WaitForMinigameToCompleteStep;
        }

        public QuestStepData Data {
            get { return _data; }
        }

        public void OnInjected ()
        {
        }

        /// <summary>
        /// The step starts watching for a mini-game on the next MinigameLoaded event, and keeps
        /// watching each later load until the awaited one ends. A mini-game loaded earlier is not
        /// seen.
        /// </summary>
        public IObservable<Unit> RunStep ()
        {
            return Observable.Create<Unit> (obs => {
                if (_data.IsCompleted) {
                    obs.OnCompleted ();
                } else {
                    _observer = obs;
                    UiController.MinigameLoaded += MinigameLoadedEventRaised;
                }

                return Disposable.Empty;
            });
        }

        private void MinigameLoadedEventRaised()
        {
            // Takes the first MinigameBase found in the scene. If there is none, the step waits
            // for the next load.
            var mg = UnityEngine.Object.FindObjectOfType<MinigameBase> ();
            if (mg != null) {
                mg.MinigameCompleted += Minigame_MinigameCompleted;
                mg.MinigameReplied += MinigameOnMinigameReplied;
            }
        }

        /// <summary>
        /// A replay completes the step in the same way as a completion. Both handlers of this
        /// mini-game are removed first; a later load is tracked by MinigameLoadedEventRaised.
        /// </summary>
        private void MinigameOnMinigameReplied(MinigameBase mg)
        {
            mg.MinigameReplied -= MinigameOnMinigameReplied;
            mg.MinigameCompleted -= Minigame_MinigameCompleted;

            // If the game does not match, the step waits for the next mini-game load.
            if (mg.CurrentGame == _data.Minigame) {
                CompleteStep ();
            }
        }

        private void Minigame_MinigameCompleted(MinigameBase mg)
        {
            mg.MinigameReplied -= MinigameOnMinigameReplied;
            mg.MinigameCompleted -= Minigame_MinigameCompleted;

            if (mg.CurrentGame == _data.Minigame) {
                CompleteStep ();
            }
        }

        private void CompleteStep()
        {
            UnityEngine.Debug.Log ("Minigame completed step is done");
            UiController.MinigameLoaded -= MinigameLoadedEventRaised;
            _data.IsCompleted = true;
            _observer.OnCompleted ();
        }
    }
}
