using System.Collections.Generic;
using System.Linq;

namespace DRARITEC.DormeNo.UI.HUD
{
    public static class CharacterPanelHelper
    {
        // A sleeping character's portrait shows its recovery fill; an awake one's hides it.
        public static void ChangeCharacterState(bool isSleeping, CharacterType characterType, List<CharacterHUDInfo> huds)
        {
            var hud = huds.FirstOrDefault(h => h.CharacterType == characterType);
            if (hud != null && hud.SleepCharacterFill != null)
                hud.SleepCharacterFill.gameObject.SetActive(isSleeping);
        }
    }
}
