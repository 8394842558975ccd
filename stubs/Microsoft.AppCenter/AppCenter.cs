// Stand-in for Microsoft.AppCenter (not served here): keeps the user id that the app sets, so the
// crash and event reports written by Crashes and Analytics can name the user.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static string UserId { get; private set; }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Writes one report line to standard error, e.g.
        /// "[AppCenter] event Page Viewed (name=Review Page) user=abc".
        /// </summary>
        internal static void Report(string kind, string text, IDictionary<string, string> properties)
        {
            var line = "[AppCenter] " + kind + " " + text;
            if (properties != null && properties.Count > 0)
            {
                line += " (" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + ")";
            }
            if (UserId != null)
            {
                line += " user=" + UserId;
            }
            Console.Error.WriteLine(line.Replace("\r", " ").Replace("\n", " "));
        }
    }
}
