/*
 * Step data naming the interface whose opening completes the step.
 */
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForInterfaceIsLoaded : QuestStepData
    {
        public string InterfaceName;
    }
}
