/*
 * Holds the state shared by all quest step data: a completion flag, a comment, and Copy.
 */
using System;
using Newtonsoft.Json;

namespace DRARITEC.DormeNo.Quest
{
    [Serializable]
    public class QuestStepData
    {
        public bool IsCompleted { get; set; }
        public string Comment { get; set; }

        [JsonIgnore]
        public QuestStepData Copy
        {
            get
            {
                // MemberwiseClone copies shallowly, so reference fields such as arrays are shared
                // with the copy.
                return (QuestStepData) MemberwiseClone();
            }
        }
    }
}
