// Stand-in for Microsoft.AppCenter.Analytics: each event is one stderr line "analytics: NAME {key=value, ...}".
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            // This logs even before AppCenter.Start, while App Center drops events until Analytics
            // has started.
            AppCenter.Log($"analytics: {name}{Format(properties)}");
        }

        internal static string Format(IDictionary<string, string> properties)
        {
            return properties == null || properties.Count == 0
                ? string.Empty
                : " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
        }
    }
}
