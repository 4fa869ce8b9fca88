// Stand-in for Microsoft.AppCenter.Crashes: each handled error is one stderr line "crash: TYPE: MESSAGE {key=value, ...}".
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            AppCenter.Log($"crash: {exception?.GetType().Name}: {exception?.Message}{Analytics.Analytics.Format(properties)}");
        }
    }
}
