/*
 * Keeps a local copy of the app's terms and records signing. GetTerms refreshes from the server
 * when no check is recorded, the last check is over five minutes old, or a refresh is forced.
 * GetTermsFromServer saves the server's terms when a signature is required; otherwise it saves
 * terms only when none are stored, filling a new record from the latest-terms call. SignTerms
 * sends the signature and clears the stored record's signature-required flag. GetTerms reports
 * failures to crash tracking and an alert and returns an empty terms object.
 */
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public class TermsService : APIConnector
    {

        private async Task<bool> GetTermsFromServer()
        {
            var resource = string.Format("api/mobileappv2/terms?itxAppId={0}", App.User.Token);

            var apiResponse = await APICall(resource, "terms");

            if (apiResponse.ResponseCode == "200")
            {
                var newTerms = JsonConvert.DeserializeObject<AppTerms>(apiResponse.Response);

                // When a signature is required, the server's terms replace the stored ones so that
                // signing refers to them.
                if (newTerms.AppTermsSignatureRequired)
                {
                    await App.Database.SaveTerms(newTerms);
                }
                else
                {
                    var existingTerms = await App.Database.GetTerms();
                    // Terms already stored are kept as they are. Only when nothing is stored is a
                    // new record built.
                    if (existingTerms == null)
                    {
                        existingTerms = new AppTerms();
                        // A failed latest-terms call returns an empty LatestTerms, so the saved
                        // record gets that object's default fields.
                        var latestTerms = await GetLatestTermsFromServer();
                        existingTerms.Version = latestTerms.Version;
                        existingTerms.TermsName = latestTerms.TermsName;
                        existingTerms.AppTermsHtml = latestTerms.AppTermsHtml;
                        await App.Database.SaveTerms(existingTerms);
                    }

                }
                // Any 200 response counts as success, even when nothing was saved.
                return true;
            }
            else
                return false;

        }

        private async Task<LatestTerms> GetLatestTermsFromServer()
        {
            var resource = string.Format("api/mobileappv2/latestterms?itxAppId={0}", App.User.Token);

            var apiResponse = await APICall(resource, "latestterms");

            if (apiResponse.ResponseCode == "200")
            {
                var latestTerms = JsonConvert.DeserializeObject<LatestTerms>(apiResponse.Response);

                return latestTerms;
            }
            else
                return new LatestTerms();

        }

        public async Task<(AppTerms terms, DateTime lastCheck)> GetTerms(bool forceApi)
        {
            try
            {
                var lastCheck = await App.Database.GetAPICheck("terms");

                if (lastCheck == null)
                {
                    lastCheck = new LastAPICheck { Api = "terms", Date = DateTime.MinValue };
                    forceApi = true;
                }
                else if (lastCheck.Date < DateTime.Now.AddMinutes(-5))
                {
                    forceApi = true;
                }

                if (forceApi)
                {
                    var fetched = await GetTermsFromServer();
                    if (fetched)
                    {
                        lastCheck.Date = DateTime.Now;
                        await App.Database.SaveLastAPICheck(lastCheck);
                    }
                }

                return (await App.Database.GetTerms(), lastCheck.Date);
            }
            catch (Exception ex)
            {
                // On any failure the error is tracked and shown, and a new AppTerms is returned
                // with the current time, so callers never receive a null terms object.
                Crashes.TrackError(ex);

                App.ShowAlert($"Error getting terms: {ex.Message}");

                return (new AppTerms(), DateTime.Now);
            }
        }

        public async Task<bool> SignTerms(string termsName, string termsVersion)
        {

            // signedDate carries the date and the time of day (yyyy-MM-ddTHH:mm:ss).
            var resource = string.Format("api/mobileappv2/sign?itxAppId={0}&termsName={1}&termsVersion={2}&signedDate={3}", App.User.Token, termsName, termsVersion, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));

            var apiResponse = await APICall(resource, "sign");

            if (apiResponse.ResponseCode == "200")
            {
                // Expects a terms record to be stored already, as GetTerms leaves after a
                // successful fetch. The server is told first, and the local flag is cleared only
                // after a 200 response.
                var terms = await App.Database.GetTerms();
                terms.AppTermsSignatureRequired = false;
                await App.Database.SaveTerms(terms);
                return true;
            }

            return false;

        }

    }
}
