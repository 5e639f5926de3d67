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

        /// <summary>
        /// Shows the score needed for the player's next chest for this minigame. It assumes the
        /// minigame exists in both the config and the saved state, and that ChestStep is within
        /// range of ScoreList.
        /// </summary>
        public void Init(MiniGame minigameType,float scoreToChest)
        {
            var mg = BaseMinigameConfig.MinigameList.FirstOrDefault(x => x.MiniGameType == minigameType);
            
            _character.sprite = mg.StartBriefCharacterImg;            
            _back.sprite = mg.StartBriefBackImg;

            _name.text = mg.Name;

            var ch = mg.ScoreList;
            var g = GameModel.GameState.Games.FirstOrDefault(x => x.MiniGameType == minigameType);
            
            _scoreLabel.text = ch[g.ChestStep].Score.ToString();

        }

        /// <summary>
        /// Handlers run before the window closes.
        /// </summary>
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
