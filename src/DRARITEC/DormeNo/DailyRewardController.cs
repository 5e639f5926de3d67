/*
 * Grants an album sticker pack once per calendar day, checked the first time a GameplayInterface
 * opens. The controller subscribes when injected, unsubscribes at the first gameplay interface,
 * compares the saved load time with the current UTC date, and then saves the current time. On the
 * very first run no key exists, so no reward is given and only the time is stored.
 */
using DRARITEC.Album;
using DRARITEC.DormeNo.UI;
using DRARITEC.Statistics;
using DRARITEC.TimeManagement;
using DRARITEC.UI;
using System;
using System.Globalization;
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
            // Other interfaces are ignored and the subscription stays, so the check runs on the
            // first gameplay screen only.
            if (!(openedInterface is GameplayInterface))
                return;

            UiController.InterfaceOpened -= UiControllerOnInterfaceOpened;

            if (PlayerPrefs.HasKey("LastLoadTime"))
            {
                string lastLoadTimeString = PlayerPrefs.GetString("LastLoadTime");

                // Kept in the invariant format, so a change of the device's region reads the same day;
                // a time that does not read (saved before in the device's own format) counts as an earlier day.
                DateTime lastTime;
                DateTime.TryParse(lastLoadTimeString, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastTime);

                // Only the date parts are compared. A load just after UTC midnight therefore
                // counts as a new day, even minutes after the last one.
                if (lastTime.Date < TimeProvider.CurrentTimeUtc.Date)
                {
                    GiveReward();
                }
            }

            // The time is written on every check, rewarded or not, so the next comparison starts
            // from today.
            PlayerPrefs.SetString("LastLoadTime", TimeProvider.CurrentTimeUtc.ToString(CultureInfo.InvariantCulture));
        }

        private void GiveReward()
        {
            StatsCollector.SaveChestGained();
            StatsCollector.LogEvent("Album_chest_gained");
            AlbumState.AddStickerPack(
                AlbumState.Container.Resolve<StickersPack>("RandomStickerPack"),
                "DailyRewardContent");

            // Raised after the sticker pack has been added.
            RewardGranted?.Invoke();
        }
    }
}
