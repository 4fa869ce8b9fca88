// Stand-in for Plugin.LocalNotification.Json's serializer, the one ReturningData is written with (JSON, Newtonsoft here).
using Newtonsoft.Json;

namespace Plugin.LocalNotification.Json
{
    public interface INotificationSerializer
    {
        string Serialize<TValue>(TValue value);
    }

    internal class NotificationSerializer : INotificationSerializer
    {
        public string Serialize<TValue>(TValue value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
