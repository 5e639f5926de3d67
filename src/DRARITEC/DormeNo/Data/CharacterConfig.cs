/*
 * Inspector-edited asset listing, per character type, the sprites used for its active and
 * challenge HUD icons.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Data
{
    [CreateAssetMenu(menuName = "DB/CharacterConfig")]
    public class CharacterConfig : ScriptableObject
    {
        public CharacterImageInfo[] CharactersImageInfo;

        [System.Serializable]
        public class CharacterImageInfo
        {
            public CharacterType CharacterType;
            public Sprite ActiveHUDIcon;
            public Sprite ChallengeHUDIcon;
        }
    }
}
