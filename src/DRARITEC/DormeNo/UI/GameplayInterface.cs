using DRARITEC.DormeNo.View;
using DRARITEC.Interactivity.Character;
using DRARITEC.UI;
using UnityEngine;

namespace DRARITEC.DormeNo.UI
{
    // The location's interface: touch input moves the active character of the scene's LocationView;
    // the NPC briefing window is one of its children.
    public class GameplayInterface : BaseGameplayInterface
    {
        [SerializeField]
        private NpcWindow _npcWindow;

        public NpcWindow NpcWindow
        {
            get { return _npcWindow; }
        }

        public override PlayerAgent PlayerAgent
        {
            get
            {
                var location = FindObjectOfType<LocationView>();
                var view = location != null && location.Characters != null ? location.ActiveCharacterView : null;
                return view != null ? view.PlayerAgent : null;
            }
        }

        public void HideNpcIcon()
        {
            if (_npcWindow != null) _npcWindow.Hide();
        }
    }
}
