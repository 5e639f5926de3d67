using System;
using System.Linq;
using DRARITEC.Album;
using DRARITEC.DormeNo.Minigames;
using DRARITEC.Model;
using DRARITEC.UI;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    // A mini-game scene's root. Done keeps the score, moves the chest step (giving its pack) and goes back.
    public class MinigameBase : MinigameControllerBase
    {
        // Set in the scene, so other objects can read it in their own Awake.
        [SerializeField] private MiniGame _game;

        private BaseMinigameConfig.Minigame _settings;

        [Dependency]
        public GameModel GameModel { get; set; }

        [Dependency]
        public RelocationController RelocationController { get; set; }

        [Dependency]
        public BaseUiController UIController { get; set; }

        public event Action<MinigameBase> MinigameCompleted;

        public event Action<MinigameBase> MinigameReplied;

        public MiniGame CurrentGame
        {
            get { return _game; }
        }

        // Found on first use: other objects' Awake may ask before this one's.
        public BaseMinigameConfig.Minigame CurrentMinigameSettings
        {
            get
            {
                return _settings ?? (_settings = ContainerHolder.Container.Resolve<BaseMinigameConfig>()
                    .MinigameList.First(m => m.MiniGameType == _game));
            }
        }

        public int CurrentScore { get; set; }

        public virtual void Done()
        {
            var model = GameModel.GameState.Games.First(g => g.MiniGameType == _game);
            model.Score = Math.Max(model.Score, CurrentScore);

            // One chest step a game; the last step stays and is won again.
            var steps = CurrentMinigameSettings.ScoreList;
            if (model.ChestStep < steps.Count && CurrentScore >= steps[model.ChestStep].Score)
            {
                GivePack(steps[model.ChestStep]);
                model.ChestStep = Math.Min(model.ChestStep + 1, steps.Count - 1);
            }
            GameModel.Save();

            if (MinigameCompleted != null)
                MinigameCompleted(this);
            RelocationController.GameClose();
        }

        // Plays the same mini-game again from the start.
        public void Replay()
        {
            if (MinigameReplied != null)
                MinigameReplied(this);
            UIController.LoadMinigame(_game.ToString());
        }

        private static void GivePack(BaseMinigameConfig.ScoreToChest step)
        {
            var container = ContainerHolder.Container;
            StickersPack pack;
            switch (step.Chest)
            {
                case StickerPackTypes.Premium:
                    pack = container.Resolve<StickersPack>("PremiumStickerPack");
                    break;
                case StickerPackTypes.Perdefined:
                    var staticPack = (StaticStickerPack) container.Resolve<StickersPack>("StaticStickerPack");
                    staticPack.Init(step.PredefinedStickers);
                    pack = staticPack;
                    break;
                default:
                    pack = container.Resolve<StickersPack>("RandomStickerPack");
                    break;
            }
            container.Resolve<AlbumState>().AddStickerPack(pack, null);
        }
    }
}
