/*
 * Step data holding the delay, in seconds, before the step completes.
 */
using Newtonsoft.Json;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForSecondsStep : QuestStepData
    {
        public float SecondsToWait;
    }
}
