/*
 * Loads driving statistics from the server, adds the battery level, vehicle tax and MOT details
 * and score-derived dates, and saves the result to the local SQLite database. GetProgress decides
 * whether a refresh is due and always returns what is stored locally. The date of the last
 * successful check is stored separately and moves forward only when ProgressFromServer reports
 * success, so a failed refresh is retried on the next call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using jalvivo.Helpers;
using jalvivo.Interfaces;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace jalvivo.Services
{
    public class ProgressService : APIConnector
    {
        public async Task<bool> ProgressFromServer()
        {
            var query = "api/mobileappv2/statistics?itxAppId={0}";
            var APICallURL = string.Format(query, App.User.Token);
            var apiResponse = await this.APICall(APICallURL, "statistics");

            if (apiResponse.ResponseCode == "200")
            {
                try
                {
                    var progress = JsonConvert.DeserializeObject<Statistics>(apiResponse.Response);

                    var battery = new BatteryService();
                    var level = await battery.GetBatteryLevel(false);
                    // Item1 is the first element of the tuple returned by the battery service, the
                    // level itself.
                    progress.BatteryLevel = level.Item1;


                    var dvla = new DVLAService();
                    var dvlaInfo = await dvla.GetDVLAInfo(false);

                    // Without vehicle information the MOT and tax fields keep whatever the server
                    // reply gave them.
                    if (dvlaInfo != null)
                    {
                        progress.MOTDueDate = dvlaInfo.MOTExpiryDateString;
                        progress.TaxDueDate = dvlaInfo.TaxDueDateString;
                        progress.MOTDueDaysLeft = dvlaInfo.MOTExpiryDaysLeftString;
                        progress.TaxDueDaysLeft = dvlaInfo.TaxDueDateDaysLeft;
                        progress.DVSADescription = dvlaInfo.VehicleBlurb;
                    }

                    var scores = new ScoreService();
                    var allscores = await scores.GetScores(false);
                    var scorelist = allscores.Item1.ToList();

                    // Aggregate throws on an empty sequence, so these dates are only derived when
                    // at least one score exists.
                    if (scorelist.Count > 0)
                    {
                        // get the best and worst score for use in the progress chart
                        var bestscore = scorelist.Aggregate((i1, i2) => i1.TotalScorePoints < i2.TotalScorePoints ? i1 : i2);
                        // The item with the lowest TotalScorePoints becomes bestscore and the
                        // highest becomes worstscore. For totals 40, 70 and 55, bestscore is the
                        // 40 item and worstscore the 70 item. On a tie the later item in the list
                        // wins.
                        var worstscore = scorelist.Aggregate((i1, i2) => i1.TotalScorePoints > i2.TotalScorePoints ? i1 : i2);
                        progress.BestScoreDate = bestscore.ScoreDate;
                        progress.WorstScoreDate = worstscore.ScoreDate;
                        // The earliest ScoreDate among all scores marks the start of the chart.
                        progress.StartDate = scorelist.OrderBy(x => x.ScoreDate).First().ScoreDate;
                        // Counts only the score entries flagged as driven, one per entry.
                        progress.TotalDaysDriven = scorelist.Where(x => x.Driven == true).Count();
                    }


                    App.Database.SaveProgress(progress); // Save to SQLite progress table
                }
                catch (Exception ex)
                {
                    // Any failure while building or saving the statistics is reported as false, so
                    // the caller leaves the check date unchanged.
                    Crashes.TrackError(ex);
                    return false;
                }
                return true;
            }
            else
                return false;
        }


        public async Task<(Statistics progress, DateTime updated)> GetProgress(bool forceApi)
        {
            var lastCheck = await App.Database.GetAPICheck("statistics"); // Get date of last successful API call from SQLite API table

            if (lastCheck == null)
            {
                // We've never checked, create blank record to store the API check
                lastCheck = new LastAPICheck { Api = "statistics", Date = DateTime.MinValue }; 
                // DateTime.MinValue means no refresh has ever succeeded. If this first refresh
                // also fails, that value is what the caller receives as the update time.
                forceApi = true;
            }
            else if (lastCheck.Date < DateTime.Now.AddHours(-1))// Has the last check been more than one hour ago?
            {
                // Last check was more than an hour ago, force a check with API
                forceApi = true;
            }

            // A refresh happens when the caller forces it, when no check record exists, or when
            // the last successful check is more than an hour old.
            if (forceApi)
            {
                if (await ProgressFromServer()) //Check API for current progress
                {
                    lastCheck.Date = DateTime.Now;
                    await App.Database.SaveLastAPICheck(lastCheck);
                }
            }

            // Now fetch progress from SQLite
            var progress = await App.Database.GetProgress();
            // The returned time is the last successful server check, not the time of this read.
            return (progress: progress, updated: lastCheck.Date);
        }

    }
}
