/*
 * Sets a bool parameter on every Animator under each VisualObject whose id matches, then completes
 * at once.
 */
using System.Linq;
using UnityEngine;
using UniRx;

namespace DRARITEC.DormeNo.Quest
{
	public class SetAnimatorBoolStep : QuestStepData
	{
		public SceneInteractiveObjects VisualObjectId { get; set; }

		public string VariableName { get; set; }

		public bool Value { get; set; }
	}

	public class SetAnimatorBoolStepLogic : IQuestStep
	{
		private SetAnimatorBoolStep _data;

		public QuestStepData Data
		{
			get
			{
				return this._data;
			}
		}

		public void Init(QuestStepData data)
		{
			this._data = (data as SetAnimatorBoolStep);
		}

		public IObservable<Unit> RunStep()
		{
			return Observable.Create<Unit>(obs =>
			{
				// There is no IsCompleted check, so the value is applied on every run, resumed
				// runs included; with no matching object the step still completes.
				var visuals = Object.FindObjectsOfType<VisualObject>().Where(visualObject => visualObject.InteractiveObjectId == _data.VisualObjectId);
				foreach (VisualObject visual in visuals)
				{
					var animators = visual.GetComponentsInChildren<Animator>();
					foreach (Animator animator in animators)
					{
						animator.SetBool(_data.VariableName, this._data.Value);
					}
				}
				_data.IsCompleted = true;
				obs.OnCompleted();

				return Disposable.Empty;
			});
		}
	}
}
