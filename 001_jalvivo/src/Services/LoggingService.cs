/*
 * Reports a page visit to the server by page name, only when the user has a token; the request is
 * started but not awaited.
 */
using System;

namespace jalvivo.Services
{
    public class LoggingService : APIConnector
    {
        public async void LogEvent(AppConstants.Pages page, string evt)
        {
            if (!String.IsNullOrEmpty(App.User.Token))
            {
                var url = "api/mobileappv2/page?" +
                             "itxAppId=" + App.User.Token +
                             "&pageName=" + Enum.GetName(typeof(AppConstants.Pages), page);

                var response = APICall(url, "page");
            }
        }
    }
}
