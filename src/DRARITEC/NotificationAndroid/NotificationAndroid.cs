using System;
using AndroidNotifications;
using DRARITEC.Notifications;
using UnityEngine;

namespace DRARITEC.NotificationAndroid
{
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }
        public TimeSpan RepeatTime { get; set; }
        public IosInterval RepeatTimeIos { get; set; }
    }

    public interface IRemoveNotification
    {
    }

    // Scheduling is done by construction: the push is handed to the system at once on the app's channel.
    public class NotificationAndroid : IRemoveNotification
    {
        public NotificationAndroid(Notification notification)
        {
            if (!NotificationAndroidService.ChannelRegistered)
            {
                Debug.LogWarning("[Notification] no channel, not scheduled: " + notification.Message);
                return;
            }
            NotificationService.Schedule(notification.Title, notification.Message, notification.Time, notification.RepeatTime);
        }
    }

    public static class NotificationAndroidService
    {
        internal static bool ChannelRegistered;

        // Android shows a push only on a registered channel.
        public static void Init()
        {
            ChannelRegistered = true;
        }

        public static void CancelAllScheduledNotifications()
        {
            NotificationService.CancelAll();
        }
    }
}
