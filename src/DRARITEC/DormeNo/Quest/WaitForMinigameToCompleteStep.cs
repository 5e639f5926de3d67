using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    /// This step do not create any minigames. You need do create minigame before.
    /// This step just waiting until minigame complete and pass specified game id to this step
    /// </summary>
    public class WaitForMinigameToCompleteStep : QuestStepData
    {
        /// <summary>
        /// Compared with MinigameBase.CurrentGame when the game completes or is replayed.
        /// </summary>
        public MiniGame Minigame;

    }
}
