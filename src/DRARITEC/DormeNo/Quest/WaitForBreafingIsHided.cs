using UnityEngine;
using Newtonsoft.Json;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    /// NPC open briefing window and wait until the window closed
    /// </summary>
    public class WaitForBreafingIsHided : QuestStepData
    {
        /// <summary>
        /// Selects the icon the NPC window shows with the briefing.
        /// </summary>
        public Npcs Npc;

        /// <summary>
        /// Also used as the PlayerPrefs key for the shown-once flag.
        /// </summary>
        public string WindowContent {
            get ;
            set;
        }

        /// <summary>
        /// When true, the step completes as soon as the briefing is set, without waiting for it to
        /// be hidden.
        /// </summary>
        public bool DontWait { get; set; }

        /// <summary>
        /// When true, a flag of 1 is saved under WindowContent.
        /// </summary>
        public bool ShowOnce { get; set; }
    }
}
