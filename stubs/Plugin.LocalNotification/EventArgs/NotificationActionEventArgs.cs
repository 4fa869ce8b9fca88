// Stand-in for Plugin.LocalNotification.EventArgs: the notification-tapped event's arguments and delegate.
namespace Plugin.LocalNotification.EventArgs
{
    public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

    public class NotificationEventArgs : System.EventArgs
    {
        public NotificationRequest Request { get; set; }
    }

    public class NotificationActionEventArgs : NotificationEventArgs
    {
    }
}
