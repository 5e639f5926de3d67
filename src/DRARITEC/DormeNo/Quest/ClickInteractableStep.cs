/*
 * Data for a quest step aimed at one interactive object: its id, a required count that defaults to
 * 0, and whether to disable the object after interaction, which defaults to true.
 */
namespace DRARITEC.DormeNo.Quest
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityDI;
    using UniRx;
    using DRARITEC.Model;
    using DRARITEC.DormeNo.View;
    using Newtonsoft.Json;

    /// <summary>
    /// Click on the object by X times.
    /// </summary>
    public class ClickInteractableStep : QuestStepData
    {
        public SceneInteractiveObjects InteractableObjectId { get; set; }
        public int NumberToComplete = 0;
        public bool DisableAfterInteraction = true;

    }
}
