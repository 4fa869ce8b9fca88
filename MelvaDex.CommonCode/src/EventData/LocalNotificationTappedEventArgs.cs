using System;

namespace MelvaDex.CommonCode.EventData
{
    public class LocalNotificationTappedEventArgs : EventArgs
    {
        /// <summary>
        /// The returning data the tapped notification was shown with.
        /// </summary>
        public string Data { get; set; }
    }
}
