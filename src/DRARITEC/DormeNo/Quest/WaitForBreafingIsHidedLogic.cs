/*
 * Shows an NPC briefing in the gameplay interface's NPC window and, unless DontWait is set,
 * completes the step when that briefing is hidden. Before showing, RunStep waits for an active
 * character and, when one is active, for open windows and the banner to close. ShowNpcWindow then
 * waits further for a gameplay interface to be open. Every wait path ends in ShowNpcWindow, which
 * removes the other waits first. A PlayerPrefs key named by WindowContent carries the ShowOnce
 * state between sessions.
 */
using System.Linq;
using DRARITEC.Banner;
using DRARITEC.DormeNo.Model;
using DRARITEC.UI;
using UniRx;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForBreafingIsHidedLogic : IDependent, IQuestStep
    {
        private IObserver<Unit> _observer;

        private WaitForBreafingIsHided _data;
        private static Window _window;

        private NpcWindow _npcWindow;

        private System.IDisposable _interfaceWait;

        /// <summary>
        /// True when the PlayerPrefs key named by WindowContent held 1 at Init; such a run
        /// completes without showing the briefing.
        /// </summary>
        private bool _isAlreadyShown;

        #region IDependent implementation

        [Dependency]
        public NormeNoSystem NormeNoSystem
        {
            get;
            set;
        }

        [Dependency]
        public BaseUiController UiController {
            get;
            set;
        }

        [Dependency]
        public DRARITEC.Model.GameModel GameModel
        {
            get;
            set;
        }

        #endregion

        #region IQuestStep implementation

        public QuestStepData Data {
            get {
                return _data;
            }
        }

        public void Init (QuestStepData data)
        {
            _data = data as WaitForBreafingIsHided;
            if (_data != null) {
                // Without the key the flag stays false. Example: a ShowOnce briefing stores 1 when
                // shown; if the game stops before it is hidden, the next Init reads 1 and the step
                // then completes without showing it again.
                if (PlayerPrefs.HasKey(_data.WindowContent)) {
                    _isAlreadyShown = PlayerPrefs.GetInt(_data.WindowContent) == 1;
                }
            }
        }

        #endregion

        #region IDependent implementation

        public void OnInjected ()
        {
        }

        #endregion

        public IObservable<Unit> RunStep ()
        {
            return Observable.Create<Unit> (obs => {
                if (_data.IsCompleted) {
                    obs.OnCompleted ();
                } else {
                    _observer = obs;

                    //check if any character is active
                    var hasActiveChars = GameModel.GameState.Characters.Any(ch => ch.IsActive);
                    if (hasActiveChars)
                    {
                        //check if a window or the banner is open - if no, then we can run this quest
                        if (UiController.OpenedWindowsCnt == 0 && !NormeNoSystem.BannerVisible)
                        {
                            ShowNpcWindow();
                        }
                        else
                        {
                            // Both waits can be registered at once; each handler checks only its
                            // own condition, and whichever passes first shows the briefing.
                            if (UiController.OpenedWindowsCnt > 0)
                            {
                                UiController.WindowClosed += UiControllerOnWindowClosed;
                            }

                            if (NormeNoSystem.BannerVisible)
                            {
                                NormeNoSystem.Closed += NormeNoSystemOnClosed;
                            }
                        }
                    }
                    else
                    {
                        //subscribe to the active state changing of the chars and wait until one becomes active
                        foreach (var gameStateCharacter in GameModel.GameState.Characters)
                        {
                            gameStateCharacter.ActiveStateChanged += GameStateCharacterOnActiveStateChanged;
                        }
                    }
                }

                return Disposable.Empty;
            });
        }

        private void NormeNoSystemOnClosed()
        {
            // Shows the briefing only once the banner is hidden; otherwise this handler stays
            // registered.
            if (!NormeNoSystem.BannerVisible)
            {
                ShowNpcWindow();
            }
        }

        private void UiControllerOnWindowClosed(Window window)
        {
            // Waits for the last open window: with two open, the first close keeps the step
            // waiting.
            if (UiController.OpenedWindowsCnt == 0)
            {
                ShowNpcWindow();
            }
        }

        /// <summary>
        /// All wait handlers are removed first, so the briefing is shown at most once per trigger.
        /// </summary>
        private void ShowNpcWindow()
        {
            NormeNoSystem.Closed -= NormeNoSystemOnClosed;
            UiController.WindowClosed -= UiControllerOnWindowClosed;
            // Stops a pending interface watch, including one that has just called back into this
            // method.
            if (_interfaceWait != null) _interfaceWait.Dispose();

            var gameplayInterface = UiController.OpenedInterface as DRARITEC.DormeNo.UI.GameplayInterface;
            // With no gameplay interface open (a mini-game, or one still opening), the step waits
            // until a gameplay interface is open and shows the briefing then.
            if (gameplayInterface == null)
            {
                // ObserveEveryValueChanged polls OpenedInterface each frame and re-enters this
                // method once it is a GameplayInterface.
                _interfaceWait = UiController.ObserveEveryValueChanged(c => c.OpenedInterface)
                    .Subscribe(i => { if (i as DRARITEC.DormeNo.UI.GameplayInterface != null) ShowNpcWindow(); });
                return;
            }

            _npcWindow = gameplayInterface.NpcWindow;
            _window = _npcWindow;

            // With no NpcWindow on the interface, nothing is shown and the step keeps waiting.
            if (_npcWindow != null)
            {
                if (_isAlreadyShown)
                {
                    // A briefing recorded as shown is skipped: the step completes and the key is
                    // removed, so a later session shows it again.
                    _data.IsCompleted = true;
                    PlayerPrefs.DeleteKey(_data.WindowContent);
                    _observer.OnCompleted();
                    return;
                }

                _npcWindow.BriefingHided += NpcWindowOnBriefingHided;

                if (_data.ShowOnce)
                {
                    // Marks the briefing as shown before it appears; NpcWindowOnBriefingHided
                    // removes the mark once it is hidden.
                    PlayerPrefs.SetInt(_data.WindowContent, 1);
                }

                _npcWindow.SetContent(_data.WindowContent);
                _npcWindow.SetNpcIcon(_data.Npc);
                if (_data.DontWait)
                {
                    // With DontWait the step completes right after showing, while the
                    // BriefingHided handler stays attached.
                    _data.IsCompleted = true;
                    _observer.OnCompleted();
                    return;
                }
            }
        }

        private void GameStateCharacterOnActiveStateChanged(CharacterModel characterModel)
        {
            if (!characterModel.IsActive)
            {
                return;
            }

            foreach (var gameStateCharacter in GameModel.GameState.Characters)
            {
                gameStateCharacter.ActiveStateChanged -= GameStateCharacterOnActiveStateChanged;
            }

            // This path goes straight to the briefing without the window and banner checks made in
            // RunStep.
            ShowNpcWindow();

        }

        private void NpcWindowOnBriefingHided(NpcWindow npcWindow)
        {
            // The step completes on any briefing hide; only a briefing whose ContentName contains
            // WindowContent also detaches the handler and clears the ShowOnce key.
            _data.IsCompleted = true;
            _observer.OnCompleted();

            if (npcWindow != null && npcWindow.ContentName.Contains(_data.WindowContent))
            {
                npcWindow.BriefingHided -= NpcWindowOnBriefingHided;
                PlayerPrefs.DeleteKey(_data.WindowContent);
            }
        }


    }
}
