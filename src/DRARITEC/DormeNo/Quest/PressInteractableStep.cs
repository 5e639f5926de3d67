/*
 * Runs a quest step that completes once one scene object is held down for HoldTime seconds.
 * RunStep subscribes to the object's Pressed event and hands the object GetProgress. A press
 * records Time.time and starts listening for the release. Complete is reached two ways:
 * GetProgress calls it when polled once the elapsed fraction reaches 1, and the release handler
 * calls it when the hold lasted longer than HoldTime.
 */
using System;
using System.Linq;
using UniRx;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class PressInteractableStep : QuestStepData
    {
        public SceneInteractiveObjects InteractiveObject { get; set; }
        public float HoldTime { get; set; }
    }

    public class PressInteractableStepLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;
        private PressInteractableStep _data;
        /// <summary>
        /// Time.time of the latest press; the release handler also overwrites it.
        /// </summary>
        private float _pressTime;
        private bool _isPressed;
        private UserInputReleaseInteractiveObject _userInputReleaseInteractiveObject;


        /// <summary>
        /// Returns elapsed hold time divided by HoldTime: with HoldTime 2 and 1.5 seconds held, it
        /// returns 0.75. The result is 0 whenever the object is not pressed.
        /// </summary>
        public float GetProgress()
        {
            if (_isPressed)
            {
                var progress = (Time.time - _pressTime)/_data.HoldTime;
                if (progress >= 1)
                {
                    Complete();
                }
                return progress;    
            }
            return 0;
        }

        public QuestStepData Data => _data;

        public void Init(QuestStepData data)
        {
            _data = data as PressInteractableStep;
        }

        public void OnInjected() { }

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
                    var io =
                        UnityEngine.Object.FindObjectsOfType<UserInputReleaseInteractiveObject>()
                            .Single(i => i.InteractiveObjectId == _data.InteractiveObject);
                    io.Pressed += InteractiveObjectOnPressed;
                    io.SetProgressDelegate(GetProgress);
                    io.Enable();
                }
                return Disposable.Empty;
            });
        }

        private void InteractiveObjectOnPressed(UserInputReleaseInteractiveObject userInputReleaseInteractiveObject)
        {
            _userInputReleaseInteractiveObject = userInputReleaseInteractiveObject;
            // Released is subscribed on each press and removed in the release handler, so each
            // press pairs with one release.
            userInputReleaseInteractiveObject.Released += InteractiveObjectOnReleased;
            Debug.Log("Interactive object press");
            _isPressed = true;
            _pressTime = Time.time;
        }

        private void InteractiveObjectOnReleased(UserInputReleaseInteractiveObject userInputReleaseInteractiveObject)
        {
            userInputReleaseInteractiveObject.Released -= InteractiveObjectOnReleased;
            _isPressed = false;
            Debug.Log("Interactive object release");
            // The comparison is strict, so a release at exactly HoldTime seconds does not complete
            // here.
            if (Time.time - _pressTime > _data.HoldTime)
            {
                Complete();
            }
            _pressTime = Time.time;
        }

        private void Complete()
        {
            // Clearing _isPressed first makes GetProgress return 0 afterwards, so it does not call
            // Complete again.
            _isPressed = false;
            // Uses the object stored by the press handler, so Complete relies on a press having
            // happened first.
            _userInputReleaseInteractiveObject.Pressed -= InteractiveObjectOnPressed;
            _userInputReleaseInteractiveObject.Disable();
            _data.IsCompleted = true;
            _observer.OnCompleted();
        }
    }
}
