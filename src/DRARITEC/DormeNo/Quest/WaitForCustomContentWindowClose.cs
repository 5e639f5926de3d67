using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    /// <summary>
    ///     Wait until custom window is closed
    /// </summary>
    public class WaitForCustomContentWindowClose : QuestStepData
    {
        /// <summary>
        /// Matched as a substring of the closed window's ContentName.
        /// </summary>
        public string WindowContentName;
    }
}
