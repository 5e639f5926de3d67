/*
 * Step data naming the scene to wait for; StepId is fixed and excluded from JSON.
 */
using DRARITEC.DormeNo.Quest;
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class WaitForSceneIsLoaded : QuestStepData
    {
        [JsonIgnore]
        public string StepId { get { return "WaitForSceneIsLoaded"; }}
        public string SceneName;
    }
}
