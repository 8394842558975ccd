/*
 * Keeps locally stored scores in step with the server and returns them. GetScores calls the server
 * when no previous check is recorded, the last one is over an hour old, or a refresh is forced.
 * GetScoresFromServer fetches the full or incremental score list, saves each score and moves the
 * user's latest score date forward. For app types other than Standard, CalculatesDeltas then
 * rewrites each score's change from the one before. State is shared through App.User,
 * App.AppViewModel and App.Database.
 */
using jalvivo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public class ScoreService : APIConnector, IScoreService
    {

        private async Task<bool> GetScoresFromServer()
        {
            string resource = "";
            string apiKey = "";


            // DateTime.MinValue on the user means no score date is known yet, so the full history
            // is requested. Otherwise only scores from the last known date, formatted yyyy-MM-dd,
            // are requested.
            if (App.User.LastDateWithScore == DateTime.MinValue)
            {
                resource = string.Format("api/mobileappv2/scores?itxAppId={0}", App.User.Token);
                apiKey = "scores";

            }
            else
            {
                resource = string.Format("api/mobileappv2/score?itxAppId={0}&startDate={1}", App.User.Token, App.User.LastDateWithScore.ToString("yyyy-MM-dd"));
                apiKey = "score";
            }

            APIResponse apiResponse = await APICall(resource, apiKey);

            if (apiResponse.ResponseCode == "200")
            {
                var scores = JsonConvert.DeserializeObject<List<Score>>(apiResponse.Response);

                // Set last score date to the most recent score found.

                DateTime latest = App.User.LastDateWithScore;

                // The latest date only moves forward, so an empty list leaves LastDateWithScore
                // unchanged.
                foreach (var score in scores)
                {
                    if (score.ScoreDate > latest)
                        latest = score.ScoreDate;

                    // The score's numeric AppType is cast to the AppType enum and its name is
                    // compared. After the loop the view model holds the last score's type.
                    var thisAppType = ((Constants.AppType)score.AppType).ToString();

                    if (App.AppViewModel.AppType != thisAppType)
                        App.AppViewModel.AppType = thisAppType;

                    await App.Database.SaveScore(score);
                }

                App.User.LastDateWithScore = latest;

                // Waits for the user save to finish before reporting success.
                App.Database.SaveUser().Wait();
                return true;

            }
            else
                return false;

        }


        public async Task<(List<Score> score, DateTime lastRefreshDate)> GetScores(bool forceApi)
        {
            var lastCheck = await App.Database.GetAPICheck("scores");

            // With no check record, a new one starting at DateTime.MinValue is made and the fetch
            // is forced.
            if (lastCheck == null)
            {
                lastCheck = new LastAPICheck { Api = "scores", Date = DateTime.MinValue };
                forceApi = true;
            }
            else if (lastCheck.Date < DateTime.Now.AddHours(-1))
            {
                forceApi = true;
            }

            if (forceApi)
            {
                var fetched = await GetScoresFromServer();
                // Only a successful fetch moves the check time, so a failed call is retried on the
                // next request and the returned date stays at the previous success, or MinValue if
                // there was none.
                if (fetched)
                {
                    lastCheck.Date = DateTime.Now;
                    App.Database.SaveLastAPICheck(lastCheck);
                }
            }

            // Deltas are recomputed over all stored scores on every call, not just the newly
            // fetched ones.
            if (App.AppViewModel.AppType != Constants.AppType.Standard.ToString())
                await CalculatesDeltas();

            return (await App.Database.GetScores(), lastCheck.Date);
        }


        /// <summary>
        /// In date order, each score's delta is its total minus the previous score's total, and the
        /// first score's delta is 0. For example, totals 100, 120, 110 give deltas 0, 20, -10.
        /// With no scores stored there is nothing to work out.
        /// </summary>
        public async Task CalculatesDeltas()
        {

            var scores = await App.Database.GetScores();
            List<Score> sortedScores = scores.OrderBy(x => x.ScoreDate).ToList();
            if (sortedScores.Count == 0)
                return;

            long startTotal = sortedScores.First().TotalScorePoints;

            foreach (Score score in sortedScores)
            {
                score.ScoreDelta = score.TotalScorePoints - startTotal;
                await App.Database.SaveScore(score);

                startTotal = score.TotalScorePoints;
            }

        }

    }
}
