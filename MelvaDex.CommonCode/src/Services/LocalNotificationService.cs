using MelvaDex.CommonCode.EventData;
using Akavache;
using Plugin.LocalNotification;
using Plugin.LocalNotification.EventArgs;
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Services
{
    /// <summary>
    /// This class will be a wrapper class for Local Notification plugin.
    /// The functions here will allow us to defer, delay, stop local notification.
    /// An additional underlying functionality of 'the defer/delay/stop' feature
    /// will modify/use information in key value stores ( simply container objects)
    /// </summary>
    public class LocalNotificationService : ILocalNotificationService
    {
        private const string Tag = "LocalNotificationService - ";

        public LocalNotificationService()
        {
            LocalNotificationCenter.Current.NotificationActionTapped += OnNotificationTapped;
        }

        /// <summary>
        /// Drops cached entries whose notify time is already in the past, so the cache only holds
        /// notifications that can still be cancelled.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Remove pending notifications whose scheduled time has already passed
            try
            {
                var localDataList = await BlobCache.UserAccount.GetObject<IList<NotificationRequest>>("pendingNotifications");
                if (localDataList != null)
                {
                    bool wasModified = false;
                    // Iterates over a copy because items are removed from the list inside the
                    // loop.
                    foreach (var localData in localDataList.ToArray<NotificationRequest>())
                    {
                        if (localData.Schedule.NotifyTime <= DateTime.Now)
                        {
                            localDataList.Remove(localData);
                            wasModified = true;
                        }
                    }

                    // Writes back only when something was removed, avoiding a needless cache
                    // write.
                    if (wasModified)
                    {
                        await BlobCache.UserAccount.InsertObject<IList<NotificationRequest>>("pendingNotifications", localDataList);
                    }
                }
            }
            catch (KeyNotFoundException keyNotFoundExc)
            {
                // fail silently. there is no local data to process
            }
            catch (Exception exc)
            {
            }
        }

        public event EventHandler<LocalNotificationTappedEventArgs> LocalNotificationTapped;

        public async Task ShowImmediately(int notificationId, string title, string description, string returningData)
        {
            var request = new NotificationRequest
            {
                NotificationId = notificationId,
                Title = title,
                Description = description,
                ReturningData = returningData
            };

            await LocalNotificationCenter.Current.Show(request);
        }

        public async Task ShowInFuture(int notificationId, string title, string description, string returningData, DateTime notifyTime)
        {
            var request = new NotificationRequest
            {
                NotificationId = notificationId,
                Title = title,
                Description = description,
                ReturningData = returningData
            };

            // A time that is now or past is moved to ten seconds from now, so the request is still
            // scheduled rather than dropped.
            if (notifyTime <= DateTime.Now)
            {
                notifyTime = DateTime.Now.AddSeconds(10);
            }

            request.Schedule.NotifyTime = notifyTime;

            // Not awaited, so the cache write may finish after Show returns, and failures inside
            // it are not seen here.
            AddPendingNotificationToCache(request);

            await LocalNotificationCenter.Current.Show(request);
        }

        /// <summary>
        /// async void: callers cannot await completion or observe errors; exceptions are swallowed
        /// below.
        /// </summary>
        public async void Cancel(int notificationId)
        {
            try
            {
                var localDataList = await BlobCache.UserAccount.GetObject<IList<NotificationRequest>>("pendingNotifications");
                if (localDataList != null)
                {
                    bool wasModified = false;
                    // Copy allows removal while looping; every cached entry with a matching id is
                    // cancelled and removed, not just the first.
                    foreach (var localData in localDataList.ToArray<NotificationRequest>())
                    {
                        if (localData.NotificationId == notificationId)
                        {
                            LocalNotificationCenter.Current.Cancel(localData.NotificationId);
                            localDataList.Remove(localData);
                            wasModified = true;
                        }
                    }

                    if (wasModified)
                    {
                        await BlobCache.UserAccount.InsertObject<IList<NotificationRequest>>("pendingNotifications", localDataList);
                    }
                }
            }
            catch (KeyNotFoundException keyNotFoundExc)
            {
                // fail silently. this error is self-explanatory
                // meaning there is no local data to process
                // to even delete/cancel any pending notification;
                // therefore, fail SILENTLY
            }
            catch (Exception exc)
            {
            }
        }

        public void CancelAll()
        {
            LocalNotificationCenter.Current.CancelAll();
        }

        private void OnNotificationTapped(NotificationActionEventArgs e)
        {
            // Subscribers receive the notification ReturningData as the event data.
            LocalNotificationTapped?.Invoke(this, new LocalNotificationTappedEventArgs
            {
                Data = e.Request.ReturningData
            });
        }

        // I made this a 'fire and forget' method by using async void
        private async void AddPendingNotificationToCache(NotificationRequest request)
        {
            try
            {
                // load all pending notifications from local db
                var localDataList = await BlobCache.UserAccount.GetObject<IList<NotificationRequest>>("pendingNotifications");
                // When no list has been stored yet, GetObject throws KeyNotFoundException and a
                // new list holding the request is stored in the catch below.
                if (localDataList != null)
                {
                    // Check if we already have a pending notification set for a provided schedule
                    // So if we received the same notification request twice, we delete old one
                    // and add a new one with most recent/fresh data
                    if (localDataList.Contains(request))
                    {
                        localDataList.Remove(request);
                        localDataList.Add(request);
                    }
                    else
                    {
                        localDataList.Add(request);
                    }

                    await BlobCache.UserAccount.InsertObject<IList<NotificationRequest>>("pendingNotifications", localDataList);
                }
            }
            catch (KeyNotFoundException keyNotFoundExc)
            {
                // no list is stored yet, so start one with this request
                await BlobCache.UserAccount.InsertObject<IList<NotificationRequest>>("pendingNotifications", new List<NotificationRequest> { request });
            }
            catch (Exception exc)
            {
            }
        }
    }
}
