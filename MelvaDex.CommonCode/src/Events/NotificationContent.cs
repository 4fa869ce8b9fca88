namespace MelvaDex.CommonCode.Events
{
    /// <summary>
    /// Title and body of a notification received while the app is running.
    /// </summary>
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Body { get; set; }
    }
}
