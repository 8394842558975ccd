// Stand-in for Microsoft.AppCenter.Analytics (not served here): an event the app tracks is written
// to standard error instead of being sent to App Center.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Report("event", name, properties);
        }
    }
}
