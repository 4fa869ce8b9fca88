/*
 * Declares a service that shows local notifications at once or schedules them for later under an
 * integer id. It can cancel one notification or all of them, and raises an event when one is
 * tapped.
 */
using System;
using System.Threading.Tasks;

namespace MelvaDex.CommonCode.Services
{
    public interface ILocalNotificationService
    {
        event EventHandler<CommonCode.EventData.LocalNotificationTappedEventArgs> LocalNotificationTapped;

        Task ShowImmediately(int notificationId, string title, string description, string returningData);

        Task ShowInFuture(int notificationId, string title, string description, string returningData, DateTime notifyTime);
        
        void Cancel(int notificationId);
        
        void CancelAll();
    }
}
