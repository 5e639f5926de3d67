/*
 * Logs one analytics event built from its data, then completes at once.
 */
using DRARITEC.Statistics;
using UnityDI;
using UniRx;

namespace DRARITEC.DormeNo.Quest {
	public class StatisticStep : QuestStepData {
		public string Category { get; set; }
		public string Event { get; set; }
		public string Action { get; set; }
	}
	public class StatisticStepLogic : IDependent, IQuestStep {
		private IObserver<Unit> _observer;
		private StatisticStep _data;

		[Dependency]
        public QuestSystem QuestSystem { get; set; }

		public QuestStepData Data
		{
			get
			{
				return this._data;
			}
		}
		public void Init(QuestStepData data)
		{
			this._data = (data as StatisticStep);
		}

		public void OnInjected()
		{
		}

		public IObservable<Unit> RunStep()
		{
			return Observable.Create<Unit>(obs =>
			{
				// Completed data skips logging, so a resumed line does not report the event twice.
				if (_data.IsCompleted)
				{
					obs.OnCompleted();
				}
				else
				{
					_observer = obs;

					// The three fields are joined with underscores: Category "Quest", Event "Door"
					// and Action "Open" give "Quest_Door_Open"; a null field becomes an empty
					// part.
					StatsCollector.LogEvent(string.Format("{0}_{1}_{2}", _data.Category, _data.Event, _data.Action));
					
					_data.IsCompleted = true;
					obs.OnCompleted();
				}

				return Disposable.Empty;
			});
		}
	}
}
