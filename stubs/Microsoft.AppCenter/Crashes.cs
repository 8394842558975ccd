// Stand-in for Microsoft.AppCenter.Crashes (not served here): an error the app tracks is written
// to standard error instead of being sent to App Center.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Report("error", exception.GetType().FullName + ": " + exception.Message, properties);
        }
    }
}
