/*
 * Coaches the first three Simon rounds. Simon calls Initialize when the tutorial is active,
 * PlayNextStep after each sequence replay, and CanDo on each tap. Until the hint sound has played,
 * PlayNextStep plays it, and taps unlock three seconds later. While the tutorial is active, only
 * the expected note is let through and a pulsing target marks the next note. Completing the third
 * round stores the completion key unless the tutorial repeats.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using DRARITEC.Model;
using DRARITEC.UI;
using UnityEngine;
using UniRx;
using UnityUi.Localization;

namespace DRARITEC.DormeNo.Minigames
{
    public class SimonTutorial : MonoBehaviour, IMinigameTutorialController
    {
        private Simon _controller;

        private int _currentRound;

        private int roundCount = 3;

        [SerializeField] private string tutorialSound = "SND_SIMONLIZARDS_TUTOR_1";

        [SerializeField] private Transform tutorialTarget;

        [SerializeField] private Vector2 offset = new Vector2(0.0f, -0.5f);

        bool _completeTutorial;
        private Vector3 _targetDefaultScale;
        private Tween _targetTween;
        private bool _soundComplete;

        public bool ConfigValidate
        {
            get
            {
                if (_repeatTutorial)
                    return true;
                if (PlayerPrefs.HasKey(_minigameType + "TutorialComplete")) 
                    return false;
                
                return true;
            }
        }

        public bool Active()
        {
            return ConfigValidate && !_completeTutorial;
        }

        /// <summary>
        /// Simon increments TapCount only after CanDo, so TapCount is the index of the current tap;
        /// with a 3-note sequence, TapCount 2 makes this true.
        /// </summary>
        private bool IsLastNoteInRound
        {
            get { return _controller.NeedTapNote.Count <= _controller.TapCount + 1;  }
        }

        private bool IsCorrectNote
        {
            get { return  _controller.NeedTapNote[_controller.TapCount] == _controller.LastTapNote;}
        }

        /// <summary>
        /// Rejecting wrong notes here keeps them from reaching Simon, so the player cannot lose
        /// during the tutorial.
        /// </summary>
        public bool CanDo()
        {
            if (!Active())
                return true;
            
            if (!_soundComplete)
                return false;

            if (!IsCorrectNote)
                return false;

            StopTarget();
            if (!IsLastNoteInRound)
            {
                SetTarget(GetNextNote(_controller.TapCount + 1));
            }
            else
            {
                CheckTutorialRound();
            }

            return true;
        }

        void CheckTutorialRound()
        {
            _currentRound++;
            
            if (_currentRound == roundCount)
            {
                if (!_repeatTutorial)
                    PlayerPrefs.SetInt(_minigameType + "TutorialComplete",1);
                _completeTutorial = true;
            }
        }

        bool _repeatTutorial;
        private MiniGame _minigameType;

        private void Awake()
        {
            // Reads the settings from the first MinigameBase that Unity finds in the scene; if
            // there is none, this throws.
            var currentMinigame = FindObjectOfType<MinigameBase>().CurrentMinigameSettings;
            _repeatTutorial = currentMinigame.RepeatTutorial;
            _minigameType = currentMinigame.MiniGameType;
        }

        public void Initialize(MinigameControllerBase controller)
        {
            _controller = (Simon) controller;
            // The scale captured here is what SetTarget restores before each pulse.
            _targetDefaultScale = tutorialTarget.transform.localScale;
        }

        public void PlayNextStep()
        {
            if (_controller.NeedTapNote.Count == 0)
                return;
 
            if (!_soundComplete)
            {
                PlaySound();
            }
            else
            {
                SetTarget(GetNextNote(_controller.TapCount));
            }
        }

        public void CompleteTutorial()
        {
            
        }

        public void PlaySound()
        {
            SetTarget(GetNextNote(_controller.TapCount));
            
            MasterAudio.PlaySound(tutorialSound.Get());
            // CanDo rejects every tap until this three-second timer fires.
            Observable.Timer(TimeSpan.FromSeconds(3f)).Subscribe(_ =>
            {
                _soundComplete = true;
            });
        }

        private Transform GetNextNote(int index)
        {
            var nextNote = _controller.Notes[_controller.NeedTapNote[index]];
            return nextNote.transform;
        }

        private void SetTarget(Transform current)
        {
            // Keeps the target's own z, so only x and y follow the note plus offset.
            tutorialTarget.position = new Vector3(current.position.x + offset.x, current.position.y + offset.y, tutorialTarget.position.z);
            tutorialTarget.localScale = new Vector3(_targetDefaultScale.x, _targetDefaultScale.y, _targetDefaultScale.z);
            tutorialTarget.gameObject.SetActive(true);
            SetAnimation(true);
        }

        /// <summary>
        /// Ping-pongs the scale every 0.25 seconds. The first tween goes to the default scale that
        /// SetTarget just restored, the next to 1.3 times it, and so on until StopTarget kills it.
        /// </summary>
        private void SetAnimation(bool inverse)
        {
            var endScale = inverse ? _targetDefaultScale : _targetDefaultScale * 1.3f;
            _targetTween = tutorialTarget.DOScale(endScale, 0.25f).OnComplete(() =>
            {
                SetAnimation(!inverse);
            });
        }

        private void StopTarget()
        {
            // Kill(false) skips completing the tween, so its OnComplete never fires and the pulse
            // chain ends.
            if (_targetTween != null)
                _targetTween.Kill(false);
            
            tutorialTarget.gameObject.SetActive(false);
        }
    }
}
