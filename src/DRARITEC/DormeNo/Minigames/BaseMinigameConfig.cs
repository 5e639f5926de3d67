/*
 * Asset describing each minigame (type, owning character, tutorial repeat, briefing sprites, score
 * thresholds with their chest rewards) and each comic's image, character, help text and sprites.
 */
using System.Collections.Generic;

using UnityEngine;

namespace DRARITEC.DormeNo.Minigames
{
    [CreateAssetMenu(menuName = "DB/BaseMinigameConfig")]
    public class BaseMinigameConfig : ScriptableObject
    {
        public List<Minigame> MinigameList;
        public List<ComicsInfo> ComicsList;

        [System.Serializable]
        public class Minigame
        {
            public MiniGame MiniGameType;
            public string Name;
            public CharacterType CharacterType;
            public bool RepeatTutorial;
            public List<ScoreToChest> ScoreList;
            public Sprite StartBriefBackImg;
            public Sprite StartBriefCharacterImg;
            public Sprite StartBriefNeutralCharacterImg;
            public Sprite StartBriefSadCharacterImg;
        }

        [System.Serializable]
        public class ComicsInfo
        {
            public Comics ComicsType;
            public GameObject ComicsImage;
            public CharacterType CharacterType;
            public string ComicsHelpText;
            public Sprite ComicsBackImg;
            public Sprite ComicsCharacterImg;
        }

        [System.Serializable]
        public class ScoreToChest
        {
            public int Score;
            public StickerPackTypes Chest;
            public string[] PredefinedStickers;
        }
    }
}
