/*
 * Defines quest step data that holds a target position, and its logic. When run, the logic moves
 * the LocationView's active character view to that position, marks the data completed and
 * completes the observable at once, without emitting a value.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UniRx;
using UnityDI;

using DRARITEC.Model;
using DRARITEC.DormeNo.View;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    /// Updates position of active character.
    /// </summary>
    public class ChangeActiveCharacterPositionStep : QuestStepData
    {
        public Vector3 NewPosition;
    }

    public class ChangeActiveCharacterPositionStepLogic : IDependent, IQuestStep
    {
        [Dependency]
        public GameModel GameModel { get; set; }

        [Dependency]
        public LocationView LocationView { get; set; }

        ChangeActiveCharacterPositionStep _data;

        public QuestStepData Data { get { return _data; } }

        public void Init(QuestStepData data)
        {
            // The as cast leaves _data null if a different step type is passed, and RunStep then
            // throws on subscription.
            _data = data as ChangeActiveCharacterPositionStep;
        }

        public void OnInjected()
        {
        }

        public IObservable<Unit> RunStep()
        {
            // The work runs at subscription time, so each subscription moves the character again.
            return Observable.Create<Unit>(obs =>
            {
                LocationView.ActiveCharacterView.transform.position = _data.NewPosition;
                _data.IsCompleted = true;

                obs.OnCompleted();

                return Disposable.Empty;
            });
        }
    }
}
