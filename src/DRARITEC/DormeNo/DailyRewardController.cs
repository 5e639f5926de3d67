using DRARITEC.Album;
using DRARITEC.DormeNo.UI;
using DRARITEC.Statistics;
using DRARITEC.TimeManagement;
using DRARITEC.UI;
using System;
using UnityDI;
using UnityEngine;

namespace DRARITEC.DormeNo
{
    public class DailyRewardController : IDependent
    {
        [Dependency]
        public BaseUiController UiController { get; set; }

        [Dependency]
        public AlbumState AlbumState { get; set; }

        [Dependency]
        public ICurrentTimeProvider TimeProvider { get; set; }

        public event Action RewardGranted;

        public void OnInjected()
        {
            UiController.InterfaceOpened += UiControllerOnInterfaceOpened;
        }

        private void UiControllerOnInterfaceOpened(Interface openedInterface)
        {
            if (!(openedInterface is GameplayInterface))
                return;

            UiController.InterfaceOpened -= UiControllerOnInterfaceOpened;

            if (PlayerPrefs.HasKey("LastLoadTime"))
            {
                string lastLoadTimeString = PlayerPrefs.GetString("LastLoadTime");

                var lastTime = DateTime.Parse(lastLoadTimeString);

                if (lastTime.Date < TimeProvider.CurrentTimeUtc.Date)
                {
                    GiveReward();
                }
            }

            PlayerPrefs.SetString("LastLoadTime", TimeProvider.CurrentTimeUtc.ToString());
        }

        private void GiveReward()
        {
            StatsCollector.SaveChestGained();
            StatsCollector.LogEvent("Album_chest_gained");
            AlbumState.AddStickerPack(
                AlbumState.Container.Resolve<StickersPack>("RandomStickerPack"),
                "DailyRewardContent");

            RewardGranted?.Invoke();
        }
    }
}
