/*
 * Describes a sticker-pack reward and grants it once the UI is free. RunStep completes at once
 * when the data is already completed. Otherwise it grants the reward immediately if no window is
 * open, or waits on WindowClosed until the last open window closes. Granting adds the configured
 * pack to the album, logs statistics, marks the data completed and completes the step.
 */
using DRARITEC.UI;
using DRARITEC.Album;
using DRARITEC.Banner;
using UniRx;
using UnityDI;

namespace DRARITEC.DormeNo.Quest
{
	public class RewardStep : QuestStepData
	{
		public StickerPackTypes PackType { get; set; }

		/// <summary>
		/// Sticker names used only by the Perdefined pack type.
		/// </summary>
		public string[] PredefinedStickers { get; set; }

		public string RewardWindowContent { get; set; }
	}

	public class RewardStepLogic : IDependent, IQuestStep
	{
        private IObserver<Unit> _observer;
		private RewardStep _data;

		[Dependency]
		public AlbumState AlbumState { get; set; }
		[Dependency]
		public BaseUiController UiController { get; set; }
		[Dependency]
		public QuestSystem QuestSystem { get; set; }
		[Dependency]
		public NormeNoSystem NormeNoSystem { get; set; }
		public QuestStepData Data
		{
			get
			{
				return this._data;
			}
		}

		public void Init(QuestStepData data)
		{
			this._data = data as RewardStep;
		}

		public void OnInjected()
		{
		}

		public IObservable<Unit> RunStep()
		{
			return Observable.Create<Unit>(obs =>
			{
			    // The observer is kept so the window-closed handler can complete the step later.
			    _observer = obs;
			    if (_data.IsCompleted)
			    {
			        obs.OnCompleted();
			    }
			    else if (UiController.OpenedWindowsCnt == 0)
			    {
			        CompleteGetReward();
			    }
			    else if (UiController.OpenedWindowsCnt > 0)
			    {
			        UiController.WindowClosed += UiControllerOnWindowClosed;

			    }
				return Disposable.Empty;
			});
		}

	    private void NormeNoSystemOnClosed()
	    {
	        CompleteGetReward();
	    }

	    /// <summary>
	    /// Runs on every closed window; only the close that leaves no window open grants the
	    /// reward.
	    /// </summary>
	    private void UiControllerOnWindowClosed(Window window)
	    {
	        if (UiController.OpenedWindowsCnt == 0)
	        {
	            CompleteGetReward();
	        }
	    }

        private void CompleteGetReward()
        {
            if (_observer == null)
            {
                UnityEngine.Debug.LogError("Missed _observer in RewardStep");
                return;
            }
            GiveReward();
            // The handlers are removed before completing, so later window closes cannot grant the
            // reward again.
            NormeNoSystem.Closed -= NormeNoSystemOnClosed;
            UiController.WindowClosed -= UiControllerOnWindowClosed;
            _data.IsCompleted = true;
            _observer.OnCompleted();
        }

        private void GiveReward()
		{
			// A pack type without a case adds no pack, but the statistics below are still logged.
			switch (_data.PackType)
			{
                case StickerPackTypes.Simple:
					AlbumState.AddStickerPack(AlbumState.Container.Resolve<StickersPack>("RandomStickerPack"), _data.RewardWindowContent);
					break;
				case StickerPackTypes.Premium:
					AlbumState.AddStickerPack(AlbumState.Container.Resolve<StickersPack>("PremiumStickerPack"), _data.RewardWindowContent);
					break;
				case StickerPackTypes.Perdefined:
					// The static pack is filled with the listed stickers before it is added.
					StaticStickerPack spack = AlbumState.Container.Resolve<StickersPack>("StaticStickerPack") as StaticStickerPack;
					spack.Init(_data.PredefinedStickers);
					AlbumState.AddStickerPack(spack, _data.RewardWindowContent);
					break;
			}

            DRARITEC.Statistics.StatsCollector.SaveChestGained();
		    DRARITEC.Statistics.StatsCollector.LogEvent("Album_chest_gained");
        }
	}
}
