/*
 * Runs a quest step that fills through repeated drags on one scene object and drains over time.
 * RunStep subscribes InteractiveObjectOnDragged to the object and hands it GetProgress as its
 * progress source. It also starts a timer that lowers the drag counter by RegressStep every
 * RegressStepPeriod seconds. Each drag raises the counter by one. Reaching DragCountToComplete
 * stops the timer, unhooks the handler, marks the data completed and completes the observable.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class DragWithProgressStep : QuestStepData
    {
        public SceneInteractiveObjects InteractiveObject { get; set; }
        public int DragCountToComplete;
        /// <summary>
        /// Amount taken off the drag counter on every timer tick; 0 means progress never drains.
        /// </summary>
        public int RegressStep;
        /// <summary>
        /// Timer period in seconds, 1 by default.
        /// </summary>
        public float RegressStepPeriod = 1f;
    }

    public class DragWithProgressStepLogic : IDependent, IQuestStep
    {
        private int _dragCounter;
        private IObserver<Unit> _observer;
        private UserInputDragInteractiveObject _interactiveObject;
        private DragWithProgressStep _data;
        private IDisposable _timer;

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as DragWithProgressStep;
        }

        public void OnInjected() { }

        public float GetProgress()
        {
            // Equals _dragCounter / DragCountToComplete: with a target of 10 and 4 drags, 1 - 6/10
            // = 0.4.
            return 1 - (_data.DragCountToComplete - _dragCounter)/(float)_data.DragCountToComplete;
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
                    _interactiveObject = UnityEngine.Object.FindObjectsOfType<UserInputDragInteractiveObject>().First(io => io.InteractiveObjectId == _data.InteractiveObject);
                    _interactiveObject.Dragged += InteractiveObjectOnDragged;
                    _interactiveObject.SetProgressDelegate(GetProgress);
                    _interactiveObject.Enable();
                    _interactiveObject.EnableInteraction();
                    // Example: with RegressStep 2, a 1 second period and 5 drags, the counter
                    // becomes 3 after one idle second, then 1, then 0 instead of going negative.
                    _timer = Observable.Interval(TimeSpan.FromSeconds(_data.RegressStepPeriod)).Subscribe(i =>
                    {
                        _dragCounter = Mathf.Max(0, _dragCounter - _data.RegressStep);
                    });
                }
                return Disposable.Empty;
            });
        }

        private void InteractiveObjectOnDragged(UserInputDragInteractiveObject userInputDragInteractiveObject, Vector2 vector2)
        {
            _dragCounter++;
            // DragCountToComplete 10 completes on the 10th drag, when progress reaches 1.
            if (_dragCounter >= _data.DragCountToComplete)
            {
                // The timer is stopped before completing, so it no longer lowers the counter after
                // the step is done.
                _timer.Dispose();
                userInputDragInteractiveObject.Dragged -= InteractiveObjectOnDragged;
                _data.IsCompleted = true;
                _observer.OnCompleted();
            }
        }
    }
}
