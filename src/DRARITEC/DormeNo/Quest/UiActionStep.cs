/*
 * Data for a step naming a window and its content; StepId is fixed and left out of the JSON.
 */
using Newtonsoft.Json;

namespace DRARITEC.DormeNo.Quest
{
	public class UiActionStep : QuestStepData
	{
		[JsonIgnore]
		public string StepId
		{
			get
			{
				return "UiActionStep";
			}
		}

		public string WindowName { get; set; }

		public string WindowContent { get; set; }
	}
}
