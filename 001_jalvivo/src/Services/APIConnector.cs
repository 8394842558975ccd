using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using jalvivo.Interfaces;
using jalvivo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace jalvivo.Services
{
    /// <summary>
    /// Base of every service that talks to a server. Each call returns a response, never null,
    /// and is logged for the Debug API page. Redirects are not followed, so the upgrade codes
    /// reach the app: 303 shows Upgrade Required, 302 tells the user an upgrade is available and
    /// goes on with the reply, and 410 logs the user out and shows the inactive-account page.
    /// </summary>
    public class APIConnector
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        static bool upgradeNoticeShown;

        protected Task<APIResponse> APICall(string resource, string apiName)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, AppConstants.baseURI + resource), apiName);
        }

        protected Task<APIResponse> ExternalAPICall(string url, string apiName, string jsonBody, string key)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(jsonBody, Encoding.UTF8, "application/json") };
            request.Headers.Add("x-api-key", key);
            return Send(request, apiName);
        }

        protected Task<APIResponse> ContentAPICall(string url, string apiName, string body, string contentType)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, contentType) };
            return Send(request, apiName);
        }

        private async Task<APIResponse> Send(HttpRequestMessage request, string apiName)
        {
            var started = DateTime.Now;
            APIResponse response;

            if (App.mockHTTPStatusCode != 0)
            {
                // The debug page's mocked code answers the next call once, without sending it.
                response = new APIResponse(App.mockHTTPStatusCode.ToString(), "");
                App.mockHTTPStatusCode = 0;
            }
            else if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                response = new APIResponse("1", "");
            }
            else
            {
                try
                {
                    request.Headers.Add("apiVersion", AppConstants.apiVersion);
                    using (var reply = await client.SendAsync(request))
                    {
                        response = new APIResponse(((int)reply.StatusCode).ToString(), await reply.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception)
                {
                    // No reply at all is treated as no connection.
                    response = new APIResponse("1", "");
                }
            }

            response.Uri = request.RequestUri.ToString();
            response.ApiName = apiName;
            response.Date = started;
            response.ResponseTime = DateTime.Now - started;
            Log(response);

            return await HandleResponseCode(response);
        }

        private static void Log(APIResponse response)
        {
            var appViewModel = App.AppViewModel;
            if (appViewModel == null)
                return;

            lock (client)
            {
                // A new list is assigned so the Debug API page's binding sees the change.
                appViewModel.APIResponses = new List<APIResponse>(appViewModel.APIResponses) { response };
            }
        }

        private static async Task<APIResponse> HandleResponseCode(APIResponse response)
        {
            if (response.ResponseCode == AppConstants.mustUpgradeHTTPResponse)
            {
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new UpgradeRequiredPage());
            }
            else if (response.ResponseCode == AppConstants.shouldUpgradeHTTPResponse)
            {
                if (!upgradeNoticeShown)
                {
                    upgradeNoticeShown = true;
                    Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>()?.LongAlert("A new version of the app is available. Please upgrade."));
                }

                if (!string.IsNullOrEmpty(response.Response))
                {
                    return new APIResponse("200", response.Response) { Uri = response.Uri, ApiName = response.ApiName, Date = response.Date, ResponseTime = response.ResponseTime };
                }
            }
            else if (response.ResponseCode == "410")
            {
                await new AuthService().Logout(false, false);
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new InvalidUserPage());
            }

            return response;
        }
    }
}
