using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForTriggerExit : QuestStepData
    {
        /// <summary>
        /// Matched against WorldInteractiveObject.Id.
        /// </summary>
        public WorldInteractiveObjectTypes WorldObjectId;
    }
}
