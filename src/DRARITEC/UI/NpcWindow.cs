using System;
using DRARITEC.DormeNo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DRARITEC.UI
{
    /// <summary>
    /// The NPC corner of the gameplay interface: an NPC icon with a briefing bubble whose content is
    /// loaded by name. Tapping the bubble hides the briefing.
    /// </summary>
    public class NpcWindow : CustomContentWindow, IPointerClickHandler
    {
        // One icon per Npcs member, in the enum's order.
        [SerializeField]
        private GameObject[] _npcIcons = new GameObject[0];

        public event Action<NpcWindow> BriefingHided;

        public override void SetContent(string contentPrefabPath)
        {
            ContentPlaceholder.SetActive(true);
            base.SetContent(contentPrefabPath);
        }

        public void SetNpcIcon(Npcs npc)
        {
            for (int i = 0; i < _npcIcons.Length; i++)
            {
                _npcIcons[i].SetActive(i == (int) npc);
            }
        }

        public void HideBriefing()
        {
            ContentPlaceholder.SetActive(false);
            if (BriefingHided != null)
                BriefingHided(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            HideBriefing();
        }
    }
}
