/*
 * Runs a four-note memory game. Each round, StartWithDelay waits two seconds, appends a random
 * note index 0-3, replays the whole sequence and then opens input. Taps arrive through the static
 * Note.Taped event and are queued, and Update plays them back one at a time, each waiting for
 * Note.OnEndAnim. A fully matched round raises ScoreChanged with the current level and starts the
 * next round, while a mismatch runs the game-over coroutine. While the tutorial is active, it
 * vetoes taps through CanDo and round notes are drawn without repetition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DRARITEC.Generic.Extensions;
using DRARITEC.Model;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DRARITEC.DormeNo.Minigames
{
    /// <summary>
    /// Simon minigame
    /// </summary>
    public class Simon : MinigameControllerBase
    {
        public static event Action<string,bool> OnAnimChar;

        [SerializeField]
        private Note[] _notes;
        
        public Note[] Notes
        {
            get { return _notes; }
        }

        public event Action GameOver;
        public event Action<int> ScoreChanged;
        
        private int _appearsCounter;
        private int _tapCount;
        private int _score;
        private List<int> _needTapNote;
        private List<int> _tapNote;
        private IMinigameTutorialController _tutorial;

        private int _currentAnim;

        private int _simultaneousHolesRestriction = 1;

        private int _currentDifficultyLevel = 1;

        /// <summary>
        /// Pool the tutorial draws from without replacement, so its rounds add distinct notes.
        /// </summary>
        private List<int> _randomElements = new List<int>() { 0,1, 2, 3};
        private bool _isFailTap;

        public int TapCount
        {
            get { return _tapCount; }
        }

        public List<int> NeedTapNote
        {
            get { return _needTapNote; }
        }

        public int LastTapNote { get; private set; }

        public float Delta = 1f;
        public float Interval = .5f;

        [SerializeField] private DRARITEC.Audio.Sound _success = DRARITEC.Audio.Sound.None;

        public void Start()
        {
            _needTapNote = new List<int>();
            _tapNote = new List<int>();
            IsStoped = true;
            StartCoroutine(StartWithDelay());

            Note.Taped += Note_Taped;
            Note.OnEndAnim += OnEndAnim;

            // Requires a tutorial component on the same GameObject; every tap consults it through
            // CanDo.
            _tutorial = GetComponent<IMinigameTutorialController>();
            if (_tutorial.Active())
            {
                _tutorial.Initialize(this);
            }
        }

        void Note_Taped(int number)
        {
            // Stored before the tutorial is consulted, because CanDo compares LastTapNote against
            // the expected note.
            LastTapNote = number;

            if (!_tutorial.CanDo())
                return;
            
            if (_isFailTap)
            {
                return;
            }
            
            if (_tapCount == _needTapNote.Count)
            {
                return;
            }

            Debug.Log("Tap: " + number);
            _tapNote.Add(number);

            // A wrong tap is still queued so Update can play it back and trigger game over; the
            // flag blocks every later tap.
            if (_needTapNote[_tapCount] != number)
            {
                _isFailTap = true;

            }

            _tapCount++;
        }

        /// <summary>
        /// Any note's animation end advances the playback cursor, regardless of which note
        /// finished.
        /// </summary>
        public void OnEndAnim(int number)
        {
            _currentAnim++;
            _isEndAnim = true;
        }

        private bool _isEndAnim = true;

        private void Update()
        {
            // Plays back queued taps one per animation: for sequence [2,0] and taps [2,0], note 2
            // sings and its OnEndAnim moves the cursor to 1. Note 0 then sings and, being last,
            // ends the round.
            if (_tapNote.Count > 0 && _tapNote.Count > _currentAnim && _isEndAnim)
            {
                _isEndAnim = false;
                if (_tapNote[_currentAnim] == _needTapNote[_currentAnim])
                {
                    _notes[_needTapNote[_currentAnim]].StartAnimation("sing");
                    _notes[_needTapNote[_currentAnim]].PlayTap();
                    OnAnimChar("tap",true);
                    StartCoroutine(ClearAnimation(_currentAnim));
                    if (_currentAnim + 1 == _needTapNote.Count)
                    {
                        OnAnimChar("tap",false);
                        if (ScoreChanged != null)
                        {
                            // The reward equals the level, so after three rounds the score totals
                            // 1 + 2 + 3 = 6.
                            ScoreChanged(_currentDifficultyLevel);
                        }

                        _currentDifficultyLevel++;
                        
                        
                        
                        IsStoped = true;
                        

                        StartCoroutine(StartWithDelay());
                    }
                }
                else
                {
                    OnAnimChar("mis",true);
                    StartCoroutine(CoroutineGameOver(_tapNote[_currentAnim]));
                }
            }
        }

        private IEnumerator ClearAnimation(int i)
        {
            yield return new WaitForEndOfFrame();
            _notes[_tapNote[i]].ClearAnimation();
        }

        /// <summary>
        /// Shows the miss animation on the wrong note for two Interval waits, 1 second at the
        /// default 0.5, before raising GameOver.
        /// </summary>
        private IEnumerator CoroutineGameOver(int i)
        {
            _notes[i].StartAnimation("mis");
            yield return new WaitForSeconds(Interval);
            yield return new WaitForSeconds(Interval);
            
            _notes[i].ClearAnimation();
            
            IsStoped = true;
            if (GameOver != null)
            {
                GameOver();
            }
        }

        /// <summary>
        /// Static, so all Simon instances share it. True while the sequence plays or after game
        /// over; set again when a game starts, since a game left during the player's turn leaves
        /// it false.
        /// </summary>
        public static bool IsStoped = true;

        private IEnumerator StartWithDelay()
        {
            yield return new WaitForSeconds(2);
            // Clearing here, after the delay, drops taps from the finished round before the next
            // sequence plays.
            _tapNote.Clear();
            // Unity's integer Random.Range excludes its upper bound, giving 0 to 3.
            var index = Random.Range(0, 4);
            if (_tutorial.Active())
            {
                index = _randomElements.RandomElement();
                _randomElements.Remove(index);
            }
            _needTapNote.Add(index);
            
            var i = 0;
            while (i < _needTapNote.Count)
            {
                Debug.Log("Tap: " + _needTapNote[i]);
                _notes[_needTapNote[i]].PlayTap();
                _notes[_needTapNote[i]].StartAnimation("sing");
                yield return new WaitForEndOfFrame();
                _notes[_needTapNote[i]].ClearAnimation();
                yield return new WaitForSeconds(Interval);
                i++;
            }

            yield return new WaitForSeconds(0.1f);
            IsStoped = false;
            // Resetting the cursor here discards any OnEndAnim increments raised while the
            // sequence was replayed, so checking starts at the first tap.
            _currentAnim = 0;
            _tapCount = 0;
            if (_tutorial.Active())
            {
                _tutorial.PlayNextStep();
            }
        }

        /// <summary>
        /// Taped and OnEndAnim are static events, so without unsubscribing they would keep calling
        /// this destroyed instance.
        /// </summary>
        public void OnDestroy()
        {
            Note.Taped -= Note_Taped;
            Note.OnEndAnim -= OnEndAnim;
        }
    }
}
