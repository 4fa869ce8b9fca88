// Stand-in for Plugin.LocalNotification's NotificationRequest and NotificationRequestSchedule (v10 API).
using System;

namespace Plugin.LocalNotification
{
    public class NotificationRequestSchedule
    {
        /// <summary>
        /// When to show the notification; null shows it at once.
        /// </summary>
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ReturningData { get; set; }

        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
    }
}
