/*
 * Runs a quest step that waits for the player to reach one of the listed locations. Unless the
 * data is already completed, RunStep subscribes OnLocationChanged to the static
 * RelocationController.LocationChanged event. The handler compares the string form of the new
 * location with the Locations entries. On a match it unsubscribes, marks the data completed and
 * completes the stored observer.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class ExitFromLocationStep : QuestStepData
    {
        /// <summary>
        /// Entries must equal loc.ToString() exactly, since Contains compares strings
        /// case-sensitively.
        /// </summary>
        public string[] Locations;
    }

    public class ExitFromLocationStepLogic : IDependent, IQuestStep
    {
        private ExitFromLocationStep _data;
        private LocationExit[] _exits;
        private IObserver<Unit> _observer;

        public void Init(QuestStepData data)
        {
            _data = data as ExitFromLocationStep;
        }

        public void OnInjected()
        {
            
        }

        public QuestStepData Data => _data;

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
                    RelocationController.LocationChanged += OnLocationChanged;
                    _observer = obs;
                }
                return Disposable.Empty;
            });
        }

        private void OnLocationChanged(Locations loc)
        {
            // A null list accepts any location, while an empty list accepts none; the handler
            // stays until a listed location is reached.
            if (_data.Locations == null || (_data.Locations.Length > 0 && _data.Locations.Contains(loc.ToString())))
            {
                RelocationController.LocationChanged -= OnLocationChanged;
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
        }
    }
}
