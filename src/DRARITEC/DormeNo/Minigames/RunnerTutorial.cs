/*
 * Runs the runner minigame's on-track tutorial. UpdateTutorial is polled with the player's x
 * position, measured from the segment start set by UpdateTutorialSegment. It moves to the next
 * step at cell 11, fires that step's hint one cell before its target, and freezes time on the
 * target cell. The player agent's TutorialAction event, hooked in SetPlayerAgent, marks the step
 * done. After the last step, completion is stored in PlayerPrefs unless the tutorial repeats,
 * while Update keeps looping the hint arrow.
 */
using System;
using DG.Tweening;
using DRARITEC.UI;
using UnityEngine;
using DarkTonic.MasterAudio;
using DRARITEC.DormeNo.Minigames.Runner;
using DRARITEC.Model;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityUi.Localization;
using Random = UnityEngine.Random;

namespace DRARITEC.DormeNo.Minigames
{
    public class RunnerTutorial : MonoBehaviour, IMinigameTutorialController
    {
        bool _completeTutorial;
        public event Action<TypeStep> EventPlayerAgent;
        
        private bool _soundComplete;
        private Tween _tween;
        
        /// <summary>
        /// True when the tutorial repeats; otherwise true only while PlayerPrefs has no
        /// '&lt;minigame type&gt;TutorialComplete' key.
        /// </summary>
        private bool ConfigValidate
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
        /// Also moves the step index past the last step and makes Active return false from then on.
        /// </summary>
        void CheckTutorialStep()
        {
            _stepTutorial ++;

            if(!_repeatTutorial)
                PlayerPrefs.SetInt(_minigameType + "TutorialComplete",1);
            _completeTutorial = true;
        }

        public bool CanDo()
        {
            return false;
        }

        public void Initialize(MinigameControllerBase controller)
        {
            var runerController = (RunnerController) controller;
            var currentMinigame = runerController.CurrentMinigameSettings;
            _repeatTutorial = currentMinigame.RepeatTutorial;
            _minigameType = currentMinigame.MiniGameType;
        }

        /// <summary>
        /// Must run before UpdateTutorial, which reads this agent's position.
        /// </summary>
        public void SetPlayerAgent(GameObject go)
        {
            _playerAgent = go;
            _playerAgent.GetComponent<RunnerPlayerAgent>().TutorialAction += TutorialAction;
        }

        void TutorialAction()
        {
            _stepComplete = true;
            _arrow.SetActive(false);
            // With 3 steps, completion is recorded once _stepTutorial reaches 2.
            if (_stepTutorial >= _runnerSteps.Length - 1) CheckTutorialStep();
        }
        
        [SerializeField] private GameObject _arrow;
        
        [SerializeField] private RunnerTutorialSteps[] _runnerSteps;
        private GameObject _playerAgent;
        private int _posSegment;
        private int _stepTutorial = -1;
        private bool _incremetStep;
        private bool _stepComplete;
        
        private Vector3 _move;
        private bool _moveToBegin;
        private float _timePause;
        private float _timeHide;

        public void UpdateTutorialSegment(float pos)
        {
            _posSegment = (int) pos;
        }

        public void UpdateTutorial()
        {
            // Twelve 3-unit cells per cycle: with segment 0 and x = 40, 40 / 3 = 13.3 truncates to
            // 13, and 13 % 12 = 1. Positions 3 or more units behind the segment give a negative
            // remainder, which the clamp raises to 0.
            int currentPos = Mathf.Clamp((int) ((_playerAgent.transform.position.x - _posSegment) / 3f) % 12,0,12);

            // The latch stops repeated increments while the player stays in cell 11, and it is
            // released only when the new step's hint starts.
            if (currentPos == 11 && !_incremetStep)
            {
                
                _stepTutorial ++;
                _stepComplete = false;
                _incremetStep = true;
            }
            
            if(_stepTutorial < 0)
                return;
            
            if (!_stepComplete && _runnerSteps[_stepTutorial].Cell == currentPos + 1)
            {
                
                if (EventPlayerAgent != null) EventPlayerAgent.Invoke( _runnerSteps[_stepTutorial].TypeStep);
                
                // Only the first frame of the slow-down sees full time scale, so the sound, the
                // arrow setup and the latch release happen once per hint.
                if (Time.timeScale == 1)
                {
                    MasterAudio.PlaySound(_runnerSteps[_stepTutorial].TutorialSound.Get());
                    _arrow.SetActive(true);
                    _arrow.transform.localPosition = _runnerSteps[_stepTutorial].Arrow.Begin;
                    _arrow.transform.eulerAngles = _runnerSteps[_stepTutorial].Arrow.Rotation;
                    // Dividing by 30 brings the arrow from Begin to End in 30 Update frames.
                    _move = (_runnerSteps[_stepTutorial].Arrow.End - _runnerSteps[_stepTutorial].Arrow.Begin) / 30;
                    _incremetStep = false;
                }

                // Slows time by 0.03 per frame, down to 0.
                if(Time.timeScale > 0 ) Time.timeScale = Mathf.Max(0, Time.timeScale - 0.03f);
               
            }
            else if(!_stepComplete && _runnerSteps[_stepTutorial].Cell == currentPos)
            {
                // Time is held at zero for as long as the player is on the target cell and the
                // step stays incomplete.
                Time.timeScale = 0;
            }
        }

        /// <summary>
        /// Update runs even at time scale zero, and _move ignores frame time, so the arrow keeps
        /// looping while the game is frozen.
        /// </summary>
        void Update()
        {
            if(_completeTutorial)
                return;
            
            if(_stepTutorial < 0)
                return;
            
            if(_moveToBegin)
                return;
            
            if(Vector3.Distance(_arrow.transform.localPosition,_runnerSteps[_stepTutorial].Arrow.End) < 1)
            {
                ArrowAnim(0.2f);
                return;
            }
            
            _arrow.transform.localPosition += _move;
        }

        /// <summary>
        /// Counts Time.fixedDeltaTime, a constant step, through two waits of `time` each, then
        /// snaps the arrow back to Begin; a 0.02 step with time 0.2 takes about 20 frames.
        /// </summary>
        void ArrowAnim(float time)
        {
            _timePause += Time.fixedDeltaTime;
            if(_timePause < time)
                return;
            
            _timeHide += Time.fixedDeltaTime;
            if(_timeHide < time)
                return;
            
            _timePause = 0;
            _timeHide = 0;
            _moveToBegin = true;
            _arrow.transform.localPosition  = _runnerSteps[_stepTutorial].Arrow.Begin;
            _moveToBegin = false;
            
        }

        bool _repeatTutorial;
        private MiniGame _minigameType;

        public void PlayNextStep()
        {
            
        }

        public void CompleteTutorial()
        {
            Time.timeScale = 1;
            if (!_repeatTutorial) PlayerPrefs.SetInt(_minigameType + "TutorialComplete",1) ;
        }
    }
    
    /// <summary>
    /// One step: Cell is the 0-11 cell where time stops, TypeStep is passed to EventPlayerAgent,
    /// and Arrow gives the arrow's local path and rotation.
    /// </summary>
    [Serializable]
    public class RunnerTutorialSteps
    {
        public int Cell;
        public TypeStep TypeStep;

        public ArrowSettingTutorial Arrow;

        public string TutorialSound = "SND_RUNNER_TUTOR_1";
    }

    [Serializable]
    public class ArrowSettingTutorial
    {
        public Vector3 Begin;
        public Vector3 End;
        public Vector3 Rotation;
    }
}
