// Stand-in for Plugin.LocalNotification's LocalNotificationCenter: the phone's notification shade is the device console.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.LocalNotification.EventArgs;
using Plugin.LocalNotification.Json;

namespace Plugin.LocalNotification
{
    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; set; } = new ConsoleNotificationService();

        public static INotificationSerializer Serializer { get; set; } = new NotificationSerializer();
    }

    /// <summary>
    /// Shows a notification as the line "notification: TITLE / BODY", at once or at its
    /// Schedule.NotifyTime; a scheduled one can be cancelled until then.
    /// </summary>
    internal class ConsoleNotificationService : INotificationService
    {
        #region Fields

        private readonly Dictionary<int, Timer> m_scheduled = new Dictionary<int, Timer>();

        #endregion

        #region Events

        // Raised by a tap in the phone's notification shade; the device console offers no such tap.
#pragma warning disable CS0067
        public event NotificationActionTappedEventHandler NotificationActionTapped;
#pragma warning restore CS0067

        #endregion

        #region Methods

        /// <summary>
        /// Writes a console line instead of posting a system notification, at once when NotifyTime
        /// is null or already past.
        /// </summary>
        public Task<bool> Show(NotificationRequest request)
        {
            var delay = (request.Schedule?.NotifyTime ?? DateTime.Now) - DateTime.Now;

            if (delay <= TimeSpan.Zero)
            {
                Print(request);
                return Task.FromResult(true);
            }

            lock (this.m_scheduled)
            {
                this.Cancel(request.NotificationId);
                this.m_scheduled[request.NotificationId] = new Timer(_ =>
                {
                    lock (this.m_scheduled)
                    {
                        if (!this.m_scheduled.Remove(request.NotificationId))
                        {
                            return;
                        }
                    }

                    Print(request);
                }, null, delay, Timeout.InfiniteTimeSpan);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns true whether or not an id was pending, and stops only timers that have not
        /// fired; the library also removes notifications already delivered.
        /// </summary>
        public bool Cancel(params int[] notificationIdList)
        {
            lock (this.m_scheduled)
            {
                foreach (var id in notificationIdList)
                {
                    if (this.m_scheduled.Remove(id, out var timer))
                    {
                        timer.Dispose();
                    }
                }
            }

            return true;
        }

        public bool CancelAll()
        {
            lock (this.m_scheduled)
            {
                foreach (var timer in this.m_scheduled.Values)
                {
                    timer.Dispose();
                }

                this.m_scheduled.Clear();
            }

            return true;
        }

        private static void Print(NotificationRequest request)
        {
            Console.WriteLine($"notification: {request.Title} / {request.Description}");
        }

        #endregion
    }
}
