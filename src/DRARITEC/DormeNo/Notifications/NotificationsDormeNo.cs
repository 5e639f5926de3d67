/*
 * Builds this game's local push notifications on top of NotificationManager: energy restored,
 * discount offer, weekly retention, daily reward and one per quest location. While the game runs,
 * quest-sequence and daily-reward events queue notes through CreateNotification. When the base
 * class calls InitReminder on pause or quit, the energy, offer and retention notes are added, the
 * base schedules the whole list, and the two event handlers are detached. Delays are seconds for
 * one-shot notes and minutes for repeating ones, because that is how the base class reads them.
 */
namespace DRARITEC.DormeNo.Notifications
{
    using DRARITEC.DormeNo.InAppPurchase;
    using DRARITEC.DormeNo.Model;
    using DRARITEC.DormeNo.Quest;
    using DRARITEC.Model;
    using System;
    using UnityEngine;
    using UnityDI;
    using System.Linq;
    using DRARITEC.Notifications;

    public class NotificationsDormeNo : DRARITEC.Notifications.NotificationManager
    {
        const string _weeklyMsgKey = "PUSH_RETENTION";
        const string _offerMsgKey = "PUSH_OFFER";
        const string _dailyRewardMsgKey = "PUSH_DAILY_REWARD";
        const string _energyMsgKey = "PUSH_ENERGY_RESTORED";
        const string _appMsgKey = "APP_NAME_BASE";

        [Dependency] public IInAppPurchases InAppPurchases { get; set; }
        [Dependency] public GameModel GameModel { get; set; }
        [Dependency] public DailyRewardController DailyRewardController { get; set; }
        [Dependency] public QuestSystem QuestSystem { get; set; }

        public override void Awake()
        {
            // base.Awake runs Init, which cancels earlier schedules before the handlers below
            // start queuing new notes.
            base.Awake();
            QuestSystem.QuestSequenceCompleted += OnQuestSeqCompletedPush;
            DailyRewardController.RewardGranted += OnDailyRewardGained;
        }

        public  override void InitReminder()
        {
            // Mirrors the base flag, so a second InitReminder before a resume adds no further
            // copies of these notes to the list.
            if (!_hasNotificationsAddToSystem)
            {
                AddNotifications();
            }

            base.InitReminder();

            // After this, later quest completions and rewards queue no notes, even after the app
            // resumes.
            QuestSystem.QuestSequenceCompleted -= OnQuestSeqCompletedPush;
            DailyRewardController.RewardGranted -= OnDailyRewardGained;
        }

        private void AddNotifications()
        {
            // Picks the sleeping character with the lowest energy, or null when no character is
            // sleeping.
            var hungryChar = GameModel.GameState.Characters.
                             Where(q => q.IsSleeping).
                             OrderBy(q => q.Energy.Amount).
                             FirstOrDefault();

            if (hungryChar != null)
            {
                // Remaining fraction times full recovery time: with Amount 0.25 and
                // TimeToFullRecover 3600, the note fires 2700 seconds later.
                var timeToRestoreEnergy = (1 - hungryChar.Energy.Amount) * hungryChar.Energy.TimeToFullRecover;

                var energyNote = new NotificationItem(_appMsgKey, _energyMsgKey, timeToRestoreEnergy);
                CreateNotification(energyNote);
            }
            
            OfferPush();
            
            // Repeating constructor: the base class reads 3 * 24 * 60 = 4320 as minutes, which is
            // three days, for both the first delay and the Android repeat; iOS repeats weekly.
            var retentionNote = new NotificationItem(_appMsgKey, _weeklyMsgKey, 3 * 24 * 60, DRARITEC.Notifications.IosInterval.Week);
            CreateNotification(retentionNote); 
        }

        private void OfferPush()
        {
            // All conditions must hold: IsDonatPlayer is false, the next day reaches DaysToShow,
            // both "TreeIsFallen" and "Treasure" prefs equal 1, and the offer is not cooling down.
            if (!InAppPurchases.IsDonatPlayer() &&
                    GameModel.GameState.DaysCounter + 1 >= GameModel.GameState.DiscountOfferInfo.DaysToShow &&
                    PlayerPrefs.GetInt("TreeIsFallen") == 1 && PlayerPrefs.GetInt("Treasure") == 1 && !GameModel.GameState.DiscountOfferInfo.InCooldown)
            {
                // 24 * 60 * 60 = 86400 seconds, one day after the note was created.
                var offerNote = new NotificationItem(_appMsgKey, _offerMsgKey, 24 * 60 * 60);
                CreateNotification(offerNote);
            }
        }

        private void OnDailyRewardGained()
        {
            // Each RewardGranted event while subscribed queues another one-day note.
            var dailyNote = new NotificationItem(_appMsgKey, _dailyRewardMsgKey, 24 * 60 * 60);
            CreateNotification(dailyNote);
        }

        private void OnQuestSeqCompletedPush()
        {
            // Enum.Parse throws ArgumentException when CurrentLocationName matches no Locations
            // member.
            var currentLocation = (Locations)Enum.Parse(typeof(Locations), QuestSystem.CurrentLocationName);

            string key = string.Empty;

            switch (currentLocation)
            {
                case Locations.LOC_Glade:
                    key = "PUSH_QUEST001";
                    break;
                case Locations.LOC_Forest:
                    key =  "PUSH_QUEST002";
                    break;
                case Locations.LOC_Cave2:
                    key = "PUSH_QUEST003";
                    break;
                case Locations.LOC_Hills:
                    key = "PUSH_QUEST004";
                    break;
                case Locations.LOC_Cliffs:
                    key = "PUSH_QUEST005";
                    break;
               // Any location without its own key, such as a cave other than LOC_Cave2, gets
               // "ERROR_PUSH".
               default:
                    key = "ERROR_PUSH";
                    break;
            }

            var note = new NotificationItem(_appMsgKey, key, QuestSystem.SecondsToRandomQuest);
            CreateNotification(note);
        }
    }
}
