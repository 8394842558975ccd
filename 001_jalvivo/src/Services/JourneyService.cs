/*
 * Keeps a local store of the user's journeys in step with the server and serves it to callers.
 * GetJourneys refreshes from the server when forced, when no "journeys" check record exists, or
 * when the last successful check is over an hour old. A refresh downloads the last 7 days and
 * saves each journey. It then reads every stored journey, starts a background delete of those that
 * started more than 8 days ago, and returns the list with the check date. GetJourneyParts loads a
 * journey's detail JSON from the database and fetches it from the server only when it is not
 * stored.
 */
using jalvivo.Interfaces;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public class JourneyService : APIConnector, IJourneyService
    {
        private async Task<bool> GetJourneysFromServer()
        {
            var url = $"api/mobileappv2/journeys?itxAppId={App.User.Token}&days=7";

            var response =
                await APICall(url, "journeys");

            // The response code is compared as a string; anything but "200" leaves the stored
            // journeys and LastJourneyCheck untouched and returns false.
            if (response.ResponseCode == "200")
            {
                // Every deserialization error is marked handled, so a bad field or item does not
                // throw and the rest of the list still loads.
                var journeys = JsonConvert.DeserializeObject<List<Journey>>(
                    response.Response, new JsonSerializerSettings
                    {
                        Error = (sender, args) =>
                        {
                            //ignore errors...to us atm
                            args.ErrorContext.Handled = true;
                        }
                    });

                foreach (var journey in journeys)
                {
                    await App.Database.SaveJourney(journey);
                }

                App.User.LastJourneyCheck = DateTime.Now;
                // Blocks until the user row is saved before reporting success.
                App.Database.SaveUser().Wait();
                return true;
            }

            return false;
        }

        public async Task<(List<Journey> journeys,DateTime lastRefreshDate)> GetJourneys(bool forceApi)
        {
            LastAPICheck lastCheck = await App.Database.GetAPICheck("journeys");

            if (lastCheck == null)
            {
                // A new record keeps Date at MinValue, so the returned refresh date stays MinValue
                // if the fetch below fails.
                lastCheck = new LastAPICheck { Api = "journeys", Date = DateTime.MinValue };
                forceApi = true;
            }
            else if (lastCheck.Date < DateTime.Now.AddHours(-1))
            {
                // Example: last check at 10:00 and now 11:05 gives 10:00 < 10:05, so the server is
                // queried again.
                forceApi = true;
            }


            if (forceApi)
            {
                if (await GetJourneysFromServer())
                {
                    // The date moves only on a successful fetch, so a failed call is retried on
                    // the next request.
                    lastCheck.Date = DateTime.Now;
                    await App.Database.SaveLastAPICheck(lastCheck);
                }
            }

            var journeys = await App.Database.GetJourneys();

            // Relative to now, a journey that started 7 days ago is kept and one that started 9
            // days ago is queued for removal.
            var journeysForSync = journeys.Where(x => x.Start > DateTime.Now.AddDays(-8)).ToList();

            var journeysToRemove = journeys.Where(x => x.Start < DateTime.Now.AddDays(-8)).ToList();

            // Not awaited, so the deletes run after this method returns and the returned list
            // still holds the journeys being removed.
            BackgroundSync(journeysForSync, journeysToRemove);

            return (journeys, lastCheck.Date);
        }

        // Background thread - removing journeys older than the sync window
        private void BackgroundSync(List<Journey> journeys, List<Journey> journeysToRemove)
        {
            // Fire-and-forget task: no caller observes it, so exceptions are caught here and
            // reported through Crashes.TrackError.
            Task.Run(async () => {

                try
                {
                    foreach (var journey in journeysToRemove)
                    {
                        await App.Database.DeleteJourney(journey.Id);
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });

        }

        private async Task<bool> GetJourneyFromServer(Journey journey)
        {
            var url = $"api/mobileappv2/journey?itxAppId={App.User.Token}&journeyId={journey.Id}&boxId={journey.BoxId}";
            var response =
                await APICall(url, "journey");

            if (response.ResponseCode == "200")
            {
                // The raw response body is stored unparsed and keyed by journey and box id.
                var journeyParts = new JourneyParts
                {
                    BoxId = journey.BoxId,
                    JourneyId = journey.Id,
                    JourneyJSON = response.Response
                };

                await App.Database.SaveJourneyParts(journeyParts);
                return true;
            }

            return false;
        }

        public async Task<JourneyParts> GetJourneyParts(Journey journey)
        {
            var journeyParts = await App.Database.GetJourneyParts(journey.Id);
            // The fetch's result is ignored; the second database read decides what is returned.
            if (journeyParts == null)
            {
                await GetJourneyFromServer(journey);
                journeyParts = await App.Database.GetJourneyParts(journey.Id);
            }

            return journeyParts;
        }
    }
}
