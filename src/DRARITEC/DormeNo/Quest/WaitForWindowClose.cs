/*
 * Step data naming the window whose closing completes the step.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForWindowClose : QuestStepData
    {
        public string WindowName;
    }
}
