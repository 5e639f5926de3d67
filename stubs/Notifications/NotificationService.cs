// Stand-in for the Android local-notification service: scheduled items are kept in a list the player and tests can read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AndroidNotifications
{
    public class ScheduledNotification
    {
        public int Id;
        public string Title, Message;
        public DateTime FireTime;
        public TimeSpan Repeat;
    }

    public static class NotificationService
    {
        public static readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
        static int nextId;

        static NotificationService()
        {
            Engine.Reset += () => { Scheduled.Clear(); nextId = 0; };
        }

        public static int Schedule(string title, string message, DateTime fireTime, TimeSpan repeat = default(TimeSpan))
        {
            var n = new ScheduledNotification { Id = ++nextId, Title = title, Message = message, FireTime = fireTime, Repeat = repeat };
            Scheduled.Add(n);
            Debug.Log("Notification scheduled: " + title + " | " + message + " at " + fireTime.ToString("yyyy-MM-dd HH:mm:ss") +
                      (repeat > TimeSpan.Zero ? ", every " + repeat : ""));
            return n.Id;
        }

        public static void CancelAll() { Scheduled.Clear(); }
    }
}
