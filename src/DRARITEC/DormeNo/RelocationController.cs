/*
 * Moves the player between locations and into minigames or comics. GoToLocation pauses the game,
 * moves the active character to the chosen portal's position, loads the location and raises
 * LocationChanged. GoToComics and GoToMinigame store one pending request in fields, including its
 * target, character and callbacks, and open a challenge popup. Confirming the popup either opens a
 * buy window for a character that has not been bought, which resumes through StartAfterBuy after a
 * purchase, or goes on to StartComics or StartMiniGame. A minigame's brief window loads the
 * minigame scene, and GameClose later runs the caller's after-pass action or reloads the last
 * location. Each new request overwrites the stored fields of the previous one.
 */
namespace DRARITEC.DormeNo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DRARITEC.DormeNo.Data;
    using DRARITEC.DormeNo.InAppPurchase;
    using DRARITEC.DormeNo.Minigames;
    using DRARITEC.DormeNo.Model;
    using DRARITEC.DormeNo.UI;
    using DRARITEC.DormeNo.View;
    using DRARITEC.Model;
    using DRARITEC.Statistics;
    using DRARITEC.UI;
    using UnityDI;
    using UnityEngine;

    public class RelocationController : IDependent
    {
        [Dependency]
        public BaseMinigameConfig BaseMinigameConfig { get; set; }

        [Dependency]
        public GameModel GameModel { get; set; }

        [Dependency]
        public GameSettings GameSettings { get; set; }

        [Dependency]
        public BaseUiController UIController { get; set; }

        [Dependency]
        public IInAppPurchases IInAppPurchases { get; set; }

        [Dependency]
        public PurchaseProcessor PurchaseProcessor { get; set; }

        /// <summary>
        /// Cast from the injected BaseUiController in OnInjected, and used only for
        /// LoadLastOpenedLocation.
        /// </summary>
        private UIController _uiController;
        private MiniGame _minigame;
        private Comics _comics;
        private Comics _comicsOtherSide;

        private CharacterType _characterType;
        private Locations _targetLocation;
        private Portals _targetPortal;

        private StartBriefWindow _goToMiniGame;
        private MiniGameModel _minigameModel;
        private BuyCharacter _buyWin;
        private ChallengeWindow _challengeWin;

        private BaseMinigameConfig.Minigame _minigameConfig;
        private BaseMinigameConfig.ComicsInfo _comicsConfig;

        private bool _startMinigameActive;
        private bool _stopMinigameActive;
        private bool _comicsActive;

        /// <summary>
        /// Both are replaced on every GoToComics or GoToMinigame call. A null _afterPassAction
        /// makes RelocateAfterPass reload the last opened location.
        /// </summary>
        private Action _afterPassAction;
        private Action _onCancelAction;

        /// <summary>
        /// Picks the comics branch or the minigame branch in ChallengeGoConfim and StartAfterBuy.
        /// </summary>
        private bool _isComics;

        private CharacterView _currentCharacterView;

        /// <summary>
        /// Raised both when changing location and when a minigame scene is loaded.
        /// </summary>
        public event Action GoingToMinigame;

        /// <summary>
        /// Static, so listeners can subscribe without holding a controller instance.
        /// </summary>
        public static event Action<Locations> LocationChanged;

        /// <summary>
        /// Created on the first ShowHUDIcon call for a character that has not been bought, and
        /// reused after that. It is closed when a challenge popup opens or comics start.
        /// </summary>
        public BuddyPopUp Buddy { get; set; }
        
        private void OnGoingToMinigame()
        {
            if (GoingToMinigame != null)
            {
                GoingToMinigame();
            }
        }
        
        private static void OnLocationChanged(Locations loc)
        {
            if (LocationChanged != null)
            {
                LocationChanged(loc);
            }
        }

        public void OnInjected()
        {
            _uiController = UIController as UIController;
        }

        /// <summary>
        /// Pauses the model and the character first. The stats event is logged before the move, so
        /// "from" is the last opened location as it stands at that moment.
        /// </summary>
        public void GoToLocation(Locations targetLocation, Portals targetPortal, CharacterType characterType)
        {
            GameModel.Pause();
            PauseActiveCharacter(true);

            // event: character changes location
            StatsCollector.LogEvent("Location_change",
                new Dictionary<string, string>
                {
                    {"from", GameModel.GameState.LastOpenedLocation.ToString()}, 
                    {"to", targetLocation.ToString()}
                });
            OnGoingToMinigame();

            _targetLocation = targetLocation;
            _targetPortal = targetPortal;
            _characterType = characterType;

            // The spawn point is the position of the first portal setting that matches both the
            // target location and the portal.
            var targetPosition = GameSettings.PortalsSettings
                    .FirstOrDefault(p => p.Location == _targetLocation && p.Portal == _targetPortal).Position;
            GameModel.ActiveCharacter.ChangeLocation(_targetLocation, targetPosition);

            UIController.LoadLocation(_targetLocation.ToString());

            OnLocationChanged(targetLocation);
        }

        /// <summary>
        /// Besides returning the character, this replaces the stored comics config that later steps
        /// of the flow read.
        /// </summary>
        public CharacterType GetCharacterComics(Comics comics)
        {
            _comicsConfig = BaseMinigameConfig.ComicsList.FirstOrDefault(x => x.ComicsType == comics);
            return _comicsConfig.CharacterType;
        }

        /// <summary>
        /// Besides returning the character, this replaces the stored minigame config that
        /// StartMiniGame reads.
        /// </summary>
        public CharacterType GetCharacterMiniGame(MiniGame minigame)
        {
            _minigameConfig = BaseMinigameConfig.MinigameList.FirstOrDefault(x => x.MiniGameType == minigame);
            return _minigameConfig.CharacterType;
        }                                                                                                    

        public void GoToComics(Comics comics, Comics comicsOtherSide, Action afterPassAction = null, Action onCancelAction = null)
        {
            _isComics = true;
            _comicsConfig = BaseMinigameConfig.ComicsList.FirstOrDefault(x => x.ComicsType == comics);
            _comics = comics;
            _comicsOtherSide = comicsOtherSide;
            _afterPassAction = afterPassAction;
            _onCancelAction = onCancelAction;

            // For a comics type with no config, the callbacks are still stored but no window
            // opens.
            if (_comicsConfig != null)
            {
                _characterType = _comicsConfig.CharacterType;
                ShowChallengeWin();
            }
        }

        public void GoToMinigame(MiniGame minigame, Action afterPassAction = null, Action onCancelAction = null, bool isSimpleStart = false)
        {
            _isComics = false;
            _minigameConfig = BaseMinigameConfig.MinigameList.FirstOrDefault(x => x.MiniGameType == minigame);
            _afterPassAction = afterPassAction;           
            _onCancelAction = onCancelAction;                   
            _minigame = minigame;
            // When the minigame is unknown, the character from the previous request is kept and
            // nothing opens.
            _characterType = _minigameConfig != null ? _minigameConfig.CharacterType : _characterType;
            // A simple start skips the challenge popup and the purchase check and goes straight to
            // the brief window.
            if (isSimpleStart && _minigameConfig != null)
            {
                StartMiniGame();
                return;
            }

            if (_minigameConfig != null)
            {
                ShowChallengeWin();
            }
        }

        public int GetMinigameScore(MiniGame miniGame)
        {
            MiniGameModel result = GameModel.GameState.Games.FirstOrDefault(x => x.MiniGameType == miniGame);
            // int.MinValue marks a minigame with no saved state, which keeps it apart from a real
            // score of 0.
            return result != null ? result.Score : int.MinValue;
        }

        /// <summary>
        /// Does nothing outside a location scene, or when the last active character has no view
        /// there. Otherwise it remembers that view and pauses or resumes its agent.
        /// </summary>
        private void PauseActiveCharacter(bool isPaused)
        {
            var loc = UnityEngine.Object.FindObjectOfType<LocationView>();
            if(loc==null)
            {
                return;
            }

            CharacterType activeCharacter = GameModel.GameState.LastActiveCharacter;        
            _currentCharacterView = loc.Characters.FirstOrDefault(x => x.CharacterType == activeCharacter);
            if(_currentCharacterView==null)
            {
                return;
            }
            _currentCharacterView.PlayerAgent.PauseFromUI(isPaused);
        }

        public void ShowChallengeWin()
        {
            // Only one challenge popup is opened at a time. Unity's overloaded comparison makes a
            // destroyed window compare as null, which lets a new one open.
            if (_challengeWin != null)
            {
                return;
            }

            PauseActiveCharacter(true);
            
            _challengeWin = UIController.OpenWindow("Challenge_PopUp").GetComponent<ChallengeWindow>();
            _challengeWin.Init(_characterType);
            _challengeWin.OnConfim += ChallengeGoConfim;
            _challengeWin.OnCancel += ChallengeCancel;
            if (Buddy != null)
            {
                Buddy.Close();
            }
        }
       
        /// <summary>
        /// Resumes the character, then continues with comics or the minigame if the character is
        /// already bought, and otherwise opens the buy window.
        /// </summary>
        public void ChallengeGoConfim()
        {          
            PauseActiveCharacter(false);
            if (_characterType == CharacterType.Tig && !IInAppPurchases.IsPurchasedCharacter(_characterType))
            {
                if (_isComics)
                {
                    StartComics();
                }
                else
                {
                    StartMiniGame();
                }
            }

            bool isBoughtEvent = IInAppPurchases.IsPurchasedCharacter(_characterType);
            if (!isBoughtEvent)
            {
                _buyWin = UIController.OpenWindow("BuyMeWindow").GetComponent<BuyCharacter>();
                _buyWin.Init(_characterType, FromInAppChar.RelocationChar);
                _buyWin.CancelBuy += ChallengeCancel;
                _buyWin.CancelBuy += _challengeWin.StopPurchaseSound;
                _buyWin.ConfirmBuy += _challengeWin.StopPurchaseSound;
                // StartAfterBuy ignores the store id, so any purchase reported while this
                // subscription exists continues the stored flow.
                PurchaseProcessor.ProductPurchased += StartAfterBuy;
            }
            else if (_isComics)
            {
                StartComics();
            }
            else
            {
                StartMiniGame();
            }
        }

        /// <summary>
        /// Removes the purchase and buy-window handlers first, so that a later purchase or cancel
        /// does not continue a flow the player has left. It then resumes the character and runs the
        /// caller's cancel callback.
        /// </summary>
        private void ChallengeCancel()
        {
            PurchaseProcessor.ProductPurchased -= StartAfterBuy;
            _challengeWin.OnCancel -= ChallengeCancel;
            if (_buyWin != null)
            {
                _buyWin.CancelBuy -= ChallengeCancel;
                _buyWin.CancelBuy -= _challengeWin.StopPurchaseSound;
                _buyWin.ConfirmBuy -= _challengeWin.StopPurchaseSound;
            }
            
            PauseActiveCharacter(false);
            if (_onCancelAction != null)
            {
                _onCancelAction();
            }
        }

        /// <summary>
        /// For comics, the challenge popup is shown again, so confirming it now takes the bought
        /// branch. A minigame goes straight to its brief window.
        /// </summary>
        public void StartAfterBuy(string storeId)
        {
            AfterBuyCharacter();

            if (_challengeWin != null)
            {
                _challengeWin.Close();
            }

            if (_isComics)
            {
                ShowChallengeWin();
            }
            else
            {
                StartMiniGame();
            }
        }

        /// <summary>
        /// Expects the buy window and challenge window set by ChallengeGoConfim, which is the only
        /// place StartAfterBuy is subscribed.
        /// </summary>
        private void AfterBuyCharacter()
        {                      
            _buyWin.Close();
            PurchaseProcessor.ProductPurchased -= StartAfterBuy;
            _buyWin.CancelBuy -= _challengeWin.StopPurchaseSound;
            _buyWin.ConfirmBuy -= _challengeWin.StopPurchaseSound;
        }

        /// <summary>
        /// Handler for the brief window's confirm. It removes itself so that a window opened later
        /// does not fire twice, then loads the scene named after the minigame enum. The timed stat
        /// is named, for example, "Minigame_X" for a minigame named X.
        /// </summary>
        public void GoToMiniGame()
        {
            UIController.CloseAllWindows();
            OnGoingToMinigame();
            _startMinigameActive = false;
            _goToMiniGame.OnConfim -= GoToMiniGame;
            UIController.LoadMinigame(_minigame.ToString());

            StatsCollector.BeginTimedEvent(string.Format("Minigame_{0}", _minigame));
        }

        /// <summary>
        /// Called when a minigame is left. The model is resumed before the after-pass step runs.
        /// </summary>
        public void GameClose()
        {
            _stopMinigameActive = true;
            GameModel.Play();
            RelocateAfterPass();
        }

        public void ShowHUDIcon(CharacterType characterType)
        {
            bool isBoughtEvent = IInAppPurchases.IsPurchasedCharacter(characterType);
            // Only characters that have not been bought get the HUD popup. A popup that already
            // exists is initialised again instead of a new one being opened.
            if (!isBoughtEvent)
            {
                if (Buddy == null)
                {
                    Buddy = UIController.OpenWindow("BuddyPopUp").GetComponent<BuddyPopUp>();
                }
                Buddy.Init(characterType);
                var animator = Buddy.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger("SetWindow");
                }
            }
        }

        /// <summary>
        /// The caller's after-pass action and the reload of the last location are mutually
        /// exclusive, and the active character is enabled before either one.
        /// </summary>
        private void RelocateAfterPass()
        {                                                                                        
            _comicsActive = false;
            GameModel.ActiveCharacter.Enable();                  
            if (_afterPassAction != null)
            {
                _afterPassAction();
            }
            else
            {
                _uiController.LoadLastOpenedLocation();
            }
        }

        private void StartMiniGame()
        {
            // The flag blocks a second brief window until this one confirms, cancels or closes.
            if (!_startMinigameActive)
            {
                _startMinigameActive = true;
                _goToMiniGame = UIController.OpenWindow("MinigameResultScreen").GetComponent<StartBriefWindow>();

                var minigameModel = GameModel.GameState.Games.FirstOrDefault(x => x.MiniGameType == _minigame);
                // An empty score list gives int.MaxValue as the chest threshold. Otherwise the
                // entry at the saved ChestStep is used; for example, ChestStep 1 picks the second
                // score. A saved model for the minigame has to exist.
                var scoreToChest = _minigameConfig.ScoreList.Count == 0 ? int.MaxValue : _minigameConfig.ScoreList[minigameModel.ChestStep].Score;
                _goToMiniGame.Init(_minigame, scoreToChest);
                _goToMiniGame.OnConfim += GoToMiniGame;
                _goToMiniGame.OnCancel += OnCancel;
                // Closing clears the flag, so StartMiniGame can open a new brief window
                // afterwards.
                _goToMiniGame.Closing += ClearParam;
            }
        }

        private void OnCancel()
        {
            if (_onCancelAction != null)
            {
                _onCancelAction();
            }      
            ClearParam();
        }

        private void ClearParam()
        {
            _startMinigameActive = false;
        }

        /// <summary>
        /// Marks both comics pages as shown, skipping either one that has no saved state, then
        /// closes the buddy popup and finishes the same way as a minigame. No scene is loaded here.
        /// </summary>
        private void StartComics()
        {
            if (!_comicsActive)
            {
                _comicsActive = true;
                var comics = GameModel.GameState.ComicsState.FirstOrDefault(x => x.ComicsType == _comics);
                if (comics != null)
                {
                    comics.IsShow = true;
                }

                var comicsOtherSide = GameModel.GameState.ComicsState.FirstOrDefault(x => x.ComicsType == _comicsOtherSide);
                if (comicsOtherSide != null)
                {
                    comicsOtherSide.IsShow = true;
                }

                if (Buddy != null)
                {
                    Buddy.Close();
                }
                
                RelocateAfterPass();
            }
        }
    }
}
