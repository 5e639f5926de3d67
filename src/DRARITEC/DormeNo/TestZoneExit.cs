/*
 * Guards a passage between two locations behind either a comics scene or a minigame, set by the
 * serialized Transition. Start reads from PlayerPrefs whether the transition was already passed,
 * and shows the portrait of the character tied to the challenge unless it was. Entering the
 * trigger asks RelocationController to show that character's HUD icon, and leaving it closes the
 * buddy popup. Exit either lets the character straight through by setting GamePass, or routes it
 * into the comics or minigame. The success callback there records the pass and moves on through
 * the child LocationExit, while cancelling pushes the active character back out of the sphere.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using DRARITEC.DormeNo.View;
using UnityDI;
using UnityDI.SceneObjectBinding;
using UnityEngine;
using UnityEngine.UI;
using DRARITEC.DormeNo.Data;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.DormeNo.UI;

namespace DRARITEC.DormeNo
{
    public class TestZoneExit : SceneObject
    {
        /// <summary>
        /// The name of each value, joined with "IsPassed", forms the PlayerPrefs key that marks the
        /// transition as passed, so renaming a value orphans stored progress.
        /// </summary>
        public enum TransitionBetweenLocations
        {
            BetweenGladeAndForest,
            BetweenGladeAndCliffs,
            BetweenGladeAndCave,
            BetweenForestAndHills,
            BetweenForestAndCliffs,
            BetweenHillsAndCave,
            BetweenHillsAndCliffs,
        }

        /// <summary>
        /// Start replaces the Inspector value of IsPassed with whether the stored key exists.
        /// </summary>
        [Serializable]
        public class Transition
        {
            public TransitionBetweenLocations TransitionId;
            public bool IsPassed;
        }

        [SerializeField] private Transition _transition;
        /// <summary>
        /// MiniGame.Empty here makes Start treat the exit as a comics exit; with _comics also
        /// Empty, Exit lets the character pass freely.
        /// </summary>
        [SerializeField] private MiniGame _miniGame;
        [SerializeField] private Comics _comics;
        /// <summary>
        /// Handed to GoToComics next to _comics.
        /// </summary>
        [SerializeField] private Comics _comicsOtherSide;
        
        /// <summary>
        /// Activated in Start and hidden again whenever a character portrait is shown.
        /// </summary>
        [SerializeField] private GameObject _gameGo;
        
        /// <summary>
        /// Portrait objects; ShowCharacterPic hides all five before activating at most one.
        /// </summary>
        [SerializeField] private GameObject _leo;
        [SerializeField] private GameObject _tig;
        [SerializeField] private GameObject _yara;
        [SerializeField] private GameObject _mila;
        [SerializeField] private GameObject _cuba;

        /// <summary>
        /// Found among the children in Start; both success callbacks in Exit call GoToLocation on
        /// it, so Exit relies on Start having run.
        /// </summary>
        private LocationExit _locExit;

        [Dependency]
        public RelocationController RelocationController { get; set; }

        [Dependency]
        public LocationView LocationView { get; set; }
        
        [Dependency]
        public DRARITEC.Model.GameModel GameModel { get; set; }

        /// <summary>
        /// Reset to Leo on every Exit call and set to the challenge's character only when a comics
        /// or minigame is started.
        /// </summary>
        public CharacterType CharacterType { get; set; }
        /// <summary>
        /// This class only ever sets it to true, in each Exit branch that needs no challenge.
        /// </summary>
        public bool GamePass { get; set; }
        public event Action Exited;
        
        /// <summary>
        /// Captured at the top of Exit so OnCancel knows which side the character came from.
        /// </summary>
        private Vector3 _positionBeforeEnterTrigger;

        public void Start()
        {
            // Only the key's presence counts; the success callbacks in Exit store 1 under it, e.g.
            // "BetweenGladeAndForestIsPassed".
            _transition.IsPassed = PlayerPrefs.HasKey(_transition.TransitionId + "IsPassed");
            _locExit = GetComponentInChildren<LocationExit>();

            if (_gameGo != null)
            {
                _gameGo.SetActive(true);
            }

            // Start picks the minigame character first, whereas ChallengeExit and Exit look at the
            // comics first.
            if (_miniGame != MiniGame.Empty)
            {
                var character = RelocationController.GetCharacterMiniGame(_miniGame);
                ShowCharacterPic(character);
            }
            else
            {
                var character = RelocationController.GetCharacterComics(_comics);
                ShowCharacterPic(character);
            }
        }

        private void CheckScore()
        {
            var score = RelocationController.GetMinigameScore(_miniGame);
            print($"Score for minigame {_miniGame} is {score}");
            if (score == int.MinValue)
            {
                var character = RelocationController.GetCharacterMiniGame(_miniGame);
                ShowCharacterPic(character);
            }
        }

        /// <summary>
        /// With IsPassed true every portrait stays hidden and _gameGo keeps its state. Otherwise
        /// the matching portrait is shown and _gameGo hidden; a character with no case gets no
        /// portrait but still hides _gameGo.
        /// </summary>
        private void ShowCharacterPic(CharacterType character)
        {
            ClearParam();
            
            if (_transition.IsPassed)
            {
                return;
            }

            switch (character)
            {
                case CharacterType.Leo:
                    _leo.SetActive(true);
                    break;
                case CharacterType.Tig:
                    _tig.SetActive(true);
                    break;
                case CharacterType.Mila:
                    _mila.SetActive(true);
                    break;
                case CharacterType.Yara:
                    _yara.SetActive(true);
                    break;
                case CharacterType.Kuba:
                    _cuba.SetActive(true);
                    break;
            }
            print("ShowCharacterPic _gameGo = " + _gameGo);
            if (_gameGo != null)
            {
                _gameGo.SetActive(false);
            }
        }

        /// <summary>
        /// The Leo default is always replaced, by the comics character when _comics is set, else by
        /// the minigame character.
        /// </summary>
        public void ChallengeExit()
        {
            var character = CharacterType.Leo;
            
            if (_comics != Comics.Empty)
            {
                character = RelocationController.GetCharacterComics(_comics);
            }
            else
            {
                character = RelocationController.GetCharacterMiniGame(_miniGame);
            }
            
            RelocationController.ShowHUDIcon(character);
        }
        
        public void Exit()
        {
            // Taken before any early return, so OnCancel always works from the latest approach
            // position.
            _positionBeforeEnterTrigger = LocationView.ActiveCharacterView.transform.position;
            CharacterType = CharacterType.Leo;
            var firstActive = GameModel.GameState.Characters.FirstOrDefault(x => x.IsActive);
            // Nothing happens while a character switch is under way or no character is active;
            // GamePass is left unchanged.
            if (LocationView.IsStartChangingCharacter || firstActive == null)
            {
                return;
            }

            if (_miniGame == MiniGame.Empty && _comics == Comics.Empty)
            {
                GamePass = true;
                return;
            }

            // The comics route is taken only when the comics appears in the game state's
            // ComicsState list.
            if (GameModel.GameState.ComicsState.Any(x => x.ComicsType == _comics))
            {
                if (!PlayerPrefs.HasKey(_transition.TransitionId + "IsPassed"))
                {
                    CharacterType = RelocationController.GetCharacterComics(_comics);
                    RelocationController.GoToComics(_comics, _comicsOtherSide,
                        () =>
                        {
                            // The pass is stored only on success; cancelling leaves the challenge
                            // pending for the next Exit.
                            PlayerPrefs.SetInt(_transition.TransitionId + "IsPassed", 1);
                            _locExit.GoToLocation();
                        },
                        OnCancel);
                }
                else
                {
                    GamePass = true;
                }
            }
            else if (RelocationController.GetMinigameScore(_miniGame) < 0)
            {
                CharacterType = RelocationController.GetCharacterMiniGame(_miniGame);
                RelocationController.GoToMinigame(_miniGame,
                    () =>
                    {
                        PlayerPrefs.SetInt(_transition.TransitionId + "IsPassed", 1);
                        _locExit.GoToLocation();
                    }, OnCancel, false);
                    
            }
            else
            {
                GamePass = true;
            }
        }

        // The zone's own trigger is the approach: the buddy of a character not bought shows while inside it.
        private void OnTriggerEnter(Collider other)
        {
            ChallengeExit();
        }

        private void OnTriggerExit(Collider other)
        {
            LeaveChallenge();
        }

        /// <summary>
        /// Prefers the controller's Buddy and falls back to any BuddyPopUp in the scene.
        /// </summary>
        public void LeaveChallenge()
        {
            if (RelocationController.Buddy != null)
            {
                RelocationController.Buddy.Close();
            }
            else
            {
                var buddy = FindObjectOfType<BuddyPopUp>();
                if (buddy != null)
                {
                    buddy.Close();
                }
            }
        }

        /// <summary>
        /// Moves the active character from its current position along the unit vector pointing from
        /// the zone centre to the remembered position, by the collider radius plus 1. Example:
        /// radius 2 moves it 3 units away from the centre side. If the two points coincide,
        /// normalized gives a zero vector and nothing moves. A SphereCollider must sit on this
        /// GameObject.
        /// </summary>
        private void OnCancel()
        {
            var direction = (_positionBeforeEnterTrigger - transform.position).normalized;
            LocationView.ActiveCharacterView.transform.position +=
                direction * (GetComponent<SphereCollider>().radius + 1);
        }

        /// <summary>
        /// Hides all portraits when the exit is destroyed.
        /// </summary>
        public void OnDestroy()
        {
            ClearParam();
        }

        private void ClearParam()
        {
            _leo.SetActive(false);
            _tig.SetActive(false);
            _yara.SetActive(false);
            _mila.SetActive(false);
            _cuba.SetActive(false);
        }
    }
}
