/*
 * Step data naming the scene interactive zone whose trigger must be entered.
 */
using DRARITEC.DormeNo.Quest;
using DRARITEC.DormeNo.UI;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForTriggerEnter : QuestStepData
    {
        public SceneInteractiveObjects InteractiveObjectId;
    }
}
