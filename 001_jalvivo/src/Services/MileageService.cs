/*
 * Keeps a local mileage store in step with the server. GetMilages refreshes when forced, when no
 * "mileages" check record exists, or when the last successful check is over an hour old. It then
 * returns all stored mileages with that check's date. The fetch is incremental: it asks for
 * everything the first time, otherwise only from the user's latest known mileage date, and
 * advances that date to the newest record saved.
 */
using jalvivo.Interfaces;
using jalvivo.Models;
using jalvivo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public class MileageService : APIConnector,IMileageService
    {

        private async Task<bool> GetMileagesFromServer()
        {

            string url;

            // MinValue means no mileage has been seen yet, so the full-list endpoint is used.
            if (App.User.LastDateWithMileage == DateTime.MinValue)
            {
                url = $"api/mobileappv2/mileages?itxAppId={App.User.Token}";
            } else
            {
                // Only the date part is sent, so records from that whole day are requested again
                // and saved once more.
                url = $"api/mobileappv2/mileage?itxAppId={App.User.Token}&startdate={App.User.LastDateWithMileage.ToString("yyyy-MM-dd")}";

            }

            var response =
                await APICall(url, "mileages");

            if (response.ResponseCode == "200")
            {
                var mileages = JsonConvert.DeserializeObject<List<Mileage>>(response.Response);

                var lastDate = App.User.LastDateWithMileage;

                foreach (var mileage in mileages)
                {
                    // Example: stored last date day 5 and records for day 4 and day 6 give day 6;
                    // the date never moves backwards.
                    if (mileage.DateTime > lastDate) lastDate = mileage.DateTime;
                    await App.Database.SaveMileage(mileage);
                }
                App.User.LastDateWithMileage = lastDate;
                App.Database.SaveUser().Wait();
                return true;
            }

            return false;
        }

        public async Task<(List<Mileage> milage, DateTime lastRefreshDate)> GetMilages(bool forceApi)
        {
            LastAPICheck lastCheck = await App.Database.GetAPICheck("mileages");

            if (lastCheck == null)
            {
                lastCheck = new LastAPICheck { Api = "mileages", Date = DateTime.MinValue };
                forceApi = true;

            }
            else if (lastCheck.Date < DateTime.Now.AddHours(-1))
            {
                forceApi = true;
            }


            if (forceApi)
            {
                if (await GetMileagesFromServer())
                {
                    lastCheck.Date = DateTime.Now;
                    await App.Database.SaveLastAPICheck(lastCheck);
                }
            }

            var mileages = await App.Database.GetMileages();

            return (mileages, lastCheck.Date);

        }

    }
}
