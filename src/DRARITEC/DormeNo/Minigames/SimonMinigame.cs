/*
 * Connects the Simon game to its UI and score. Each completed round adds its level value to
 * CurrentScore and the score label and bumps the level label. Game over detaches both handlers and
 * finishes the minigame.
 */
using DRARITEC.Audio;
using DRARITEC.Model;
using DRARITEC.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityUi.Localization;

namespace DRARITEC.DormeNo.Minigames
{
    /// <summary>
    /// Simon minigame
    /// </summary>
    public class SimonMinigame : MinigameBase
    {
        private Simon _simon;
        private SimonUi _ui;
        
        public override void Awake()
        {
	        base.Awake();

            _ui = GetComponent<SimonUi>();
            _simon = GetComponentInChildren<Simon>();
            _simon.ScoreChanged += SimonOnScoreChanged;
	        _simon.GameOver += SimonOnGameOver;
	        _done = false;
        }

        void SimonOnGameOver()
        {
	        _simon.ScoreChanged -= SimonOnScoreChanged;
	        _simon.GameOver -= SimonOnGameOver;
            Done();
        }

        private bool _done;

        /// <summary>
        /// The _done flag lets base.Done run at most once per instance.
        /// </summary>
        public override void Done()
		{
			if (!_done)
			{
				_done = true;
				base.Done();
			}
		}

	    void SimonOnScoreChanged(int score)
        {
	        _ui.IncScore(score);
	        CurrentScore += score;
	        _ui.IncLevel();
        }
    }
}
