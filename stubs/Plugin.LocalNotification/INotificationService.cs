// Stand-in for Plugin.LocalNotification's INotificationService (v10 API).
using System.Threading.Tasks;
using Plugin.LocalNotification.EventArgs;

namespace Plugin.LocalNotification
{
    /// <summary>
    /// Fewer members than the library's interface.
    /// </summary>
    public interface INotificationService
    {
        event NotificationActionTappedEventHandler NotificationActionTapped;

        Task<bool> Show(NotificationRequest request);

        bool Cancel(params int[] notificationIdList);

        bool CancelAll();
    }
}
