/*
 * A step that records quest progress: on its first run it marks itself completed, saves the whole
 * current step list under its LocationName plus "Quests", and then completes.
 */
using Newtonsoft.Json;
using UnityDI;
using UniRx;

namespace DRARITEC.DormeNo.Quest
{
	public class SaveStep : QuestStepData
	{
		public string LocationName;
		[JsonIgnore]
		public string StepId
		{
			get
			{
				return "SaveStep";
			}
		}
	}

	public class SaveStepLogic : IDependent, IQuestStep
	{
		private SaveStep _data;

		[Dependency]
		public QuestSystem QuestSystem { get; set; }

		public void Init(QuestStepData data)
		{
			this._data = data as SaveStep;
		}

		public QuestStepData Data
		{
			get
			{
				return _data;
			}
		}

		public void OnInjected()
		{
		}

		public IObservable<Unit> RunStep()
		{
			return Observable.Create<Unit>(obs =>
			{
				if (!_data.IsCompleted)
				{
					// Marking first means the saved copy already shows this step as done, so a
					// resumed run skips it.
					_data.IsCompleted = true;
					QuestSystem.SaveQuests(_data.LocationName + "Quests");
				}
				obs.OnCompleted();
				return Disposable.Empty;
			});
		}
	}
}
