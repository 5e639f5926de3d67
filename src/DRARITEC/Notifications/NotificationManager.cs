/*
 * Keeps a list of NotificationItems and hands them to the Android notification service when the
 * app pauses or quits, and cancels them when it resumes. Awake keeps the object across scene loads
 * and cancels earlier schedules. InitReminder acts only while _hasNotificationsAddToSystem is
 * false, and RemoveAllNotifications resets that flag. Items that get scheduled, and one-shot items
 * whose delay has already passed, are removed from the list.
 */
namespace DRARITEC.Notifications
{
    using DRARITEC.NotificationAndroid;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class NotificationManager : UnityDI.SceneObjectBinding.SceneObject 
    {
        protected bool _hasNotificationsAddToSystem;
        private List<NotificationItem> TimeNotifications = new List<NotificationItem>();

        public override void Awake()
        {
            base.Awake();
            UnityEngine.Object.DontDestroyOnLoad(this);
            Init();
        }

        public void Init()
        {
            NotificationAndroidService.Init();
            RemoveAllNotifications();

            UnityEngine.Debug.Log("NotificationManager Inited");
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Pausing schedules the list; resuming cancels all schedules and re-arms InitReminder.
            // Items scheduled earlier have already left the list, so they are not scheduled again.
            if (pauseStatus)
            {
                InitReminder();
            }
            else
            {
                RemoveAllNotifications();
            }
        }

        void OnApplicationQuit()
        {
            InitReminder();
        }

        public virtual void InitReminder()
        {
            if (!_hasNotificationsAddToSystem)
            {
                _hasNotificationsAddToSystem = true;

                UnityEngine.Debug.Log("InitReminder");

                var showTime = DateTime.Now;

                // Quiet hours are 21:00 to 09:00. The shift always lands in the 9 o'clock hour: at
                // 21:xx it adds |12 - 0| = 12, at 23:xx it adds 10, at 02:xx 7, and at 08:xx 1.
                if (showTime.Hour >= 21 || showTime.Hour < 9)
                {
                    showTime = showTime.AddHours(Math.Abs(12 - (showTime.Hour + 3) % 24));

                    if (TimeNotifications.Count > 1)
                    {
                        // Keeps only the last two items, so five queued items lose the first
                        // three.
                        TimeNotifications.RemoveRange(0, TimeNotifications.Count - 2);
                    }

                }

                // Clears anything still scheduled, so only this list's items are scheduled
                // afterwards.
                NotificationAndroidService.CancelAllScheduledNotifications();
                InitTimeNotifications(showTime);               
            }
        }

        private void InitTimeNotifications(System.DateTime showTime)
        {
            // Iterates a copy because SetNote removes items from TimeNotifications during the
            // loop.
            foreach (NotificationItem note in TimeNotifications.ToList())
            {
                SetNote(note, showTime);
            }
        }

        public void CreateNotification(NotificationItem notification)
        {
            TimeNotifications.Add(notification);
        }

        public void RemoveNotification(NotificationItem notification)
        {
            if (TimeNotifications.Contains(notification))
            {
                TimeNotifications.Remove(notification);
            }
        }

        private void SetNote(NotificationItem note, DateTime showTime)
        {
            if (note.IsRepeat)
            {
                // For repeating items the delay is in minutes: 4320 schedules three days after
                // showTime and repeats every three days on Android.
                AddNotification(note.LocolizedMessage, note.LocolizedTitle, showTime.AddMinutes(note.NotificationDelay), TimeSpan.FromMinutes(note.RepeatTimeAndroid), note.RepeatTimeiOS);
                UnityEngine.Debug.LogFormat("[Notification] :Создана повторяющаяся нотификация: {0} через  {1} минут, время повтора Android: {2}, iOS: {3}", note.LocolizedMessage, note.NotificationDelay, note.RepeatTimeAndroid, note.RepeatTimeiOS);
                RemoveNotification(note);
            }
            else
            {
                DateTime now = DateTime.Now;
                // One-shot delays are in seconds, less the time since creation: a delay of 86400
                // created 600 s ago fires 85800 s after showTime.
                var timeLapsed = (now - note.NotificationTimeStamp).TotalSeconds;

                UnityEngine.Debug.Log("Время создания пуша: " + timeLapsed);

                // If the clock reads earlier than the creation time, the item is neither scheduled
                // nor removed and stays queued.
                if (timeLapsed > 0)
                {
                    var timeToPush = note.NotificationDelay - timeLapsed;

                    UnityEngine.Debug.Log("Новое время пуша: " + timeToPush);

                    if (timeToPush > 0)
                    {
                        AddNotification(note.LocolizedMessage, note.LocolizedTitle, showTime.AddSeconds(timeToPush));
                        UnityEngine.Debug.LogFormat("[Notification] :Создана  нотификация: {0} через  {1} секунд", note.LocolizedMessage, timeToPush);
                        RemoveNotification(note);
                    }
                    else
                    {
                        // Once the elapsed time reaches the delay, the item is dropped without
                        // being shown.
                        UnityEngine.Debug.LogFormat("[Notification] :Удалена нотификация: {0} - потеряна актуальность", note.LocolizedMessage);
                        RemoveNotification(note);
                    }
                }
            }
        }

        /// <summary>
        /// AddNotification schedules through this overload, which builds a NotificationAndroid from
        /// the Notification.
        /// </summary>
        private IRemoveNotification CreateNotification(Notification notification)
        {
            return new NotificationAndroid(notification);
        }

        /// <summary>
        /// Calls without repeat arguments get a zero TimeSpan and IosInterval.None, which makes a
        /// one-shot notification.
        /// </summary>
        private void AddNotification(string message, string title, DateTime dateTime, TimeSpan repeatInterval = default(TimeSpan), IosInterval? repeatIntervalIos = null)
        {      
            var item = new Notification
            {
                Title = title,
                Message = message,
                Time = dateTime,
                RepeatTime = repeatInterval,
                RepeatTimeIos = repeatIntervalIos ?? IosInterval.None,
            };

            CreateNotification(item);
        }

        #region Остановка нотификаций

        public void RemoveAllNotifications()
        {
            // Resetting the flag lets the next pause or quit schedule the list again.
            _hasNotificationsAddToSystem = false;

            NotificationAndroidService.CancelAllScheduledNotifications();
        }

        #endregion
    }
}
