/*
 * Step data naming a window and its content; StepId is fixed and kept out of JSON.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace DRARITEC.DormeNo.Quest
{
    public class UiShowStep : QuestStepData
    {
        [JsonIgnore]
        public string StepId { get { return "UiShowStep"; }}
        public string WindowName { get; set; }
        public string WindowContent { get; set; }
    }
}
