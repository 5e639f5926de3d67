/*
 * Pre-game brief window. Init fills the title, the images and the score target for the next chest
 * from the minigame config and the saved game state. Confim and Cancel raise their event before
 * closing.
 */
using System;
using System.Linq;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.Model;
using DRARITEC.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.DormeNo
{
    public class StartBriefWindow : DRARITEC.UI.Window
    {

        public event Action OnConfim;
        public event Action OnCancel;

        [UnityDI.Dependency]
        public BaseMinigameConfig BaseMinigameConfig { get; set; }

        [SerializeField]
        private Text _name;
        [SerializeField]
        private Text _scoreLabel;
        [SerializeField]
        private Image _character;
        [SerializeField]
        private Image _back;

        public void Init(MiniGame minigameType,float scoreToChest)
        {
            // If the type has no config entry, FirstOrDefault yields null and the next line
            // throws.
            var minigame = BaseMinigameConfig.MinigameList.FirstOrDefault(x => x.MiniGameType == minigameType);
            
            _character.sprite = minigame.StartBriefCharacterImg;            
            _back.sprite = minigame.StartBriefBackImg;

            _name.text = minigame.Name;

            var scores = minigame.ScoreList;
            var minigameModel = GameModel.GameState.Games.FirstOrDefault(x => x.MiniGameType == minigameType);
            
            // ChestStep from the saved state indexes the config's score list, so step 0 shows the
            // first entry's Score.
            _scoreLabel.text = scores[minigameModel.ChestStep].Score.ToString();

        }

        public void Confim()
        {
            if(OnConfim != null) OnConfim();
            Close();
        }

        public void Cancel()
        {
            if(OnCancel != null) OnCancel();
            Close();
        }
    }
}
