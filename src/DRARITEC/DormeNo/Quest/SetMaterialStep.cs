/*
 * Switches the matching VisualObjects to the highlighted or the normal material once, then
 * completes.
 */
using System.Linq;
using UnityDI;
using UniRx;

namespace DRARITEC.DormeNo.Quest
{
	public class SetMaterialStep : QuestStepData
	{
		public SceneInteractiveObjects VisualObjectId;
		public string MaterialPostfix;
	}

	public class SetMaterialStepLogic : IDependent, IQuestStep
	{
		private SetMaterialStep _data;
		public QuestStepData Data
		{
			get
			{
				return this._data;
			}
		}
		public void Init(QuestStepData data)
		{
			this._data = (data as SetMaterialStep);
		}

		public void OnInjected()
		{
		}

		public IObservable<Unit> RunStep()
		{
			return Observable.Create<Unit>(obs =>
			{
				// Completed data skips the change, so a resumed run leaves the objects' materials
				// as they are.
				if (_data.IsCompleted)
				{
					obs.OnCompleted();
				}
				else
				{
					var visuals = UnityEngine.Object.FindObjectsOfType<VisualObject>().Where(o => o.InteractiveObjectId == _data.VisualObjectId);

					// Contains is case-sensitive: a postfix "RedOutline" highlights, while
					// "outline" or any other text gives the normal material.
					if (_data.MaterialPostfix.Contains("Outline"))
						foreach (VisualObject visual in visuals)
						{
							visual.SetHighlightedMaterial();
						}
					else
						foreach (VisualObject visual in visuals)
						{
							visual.SetNormalMaterial();
						}

					_data.IsCompleted = true;
					obs.OnCompleted();
				}

				return Disposable.Empty;
			});
		}
	}
}
