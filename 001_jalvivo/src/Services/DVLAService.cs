/*
 * Supplies vehicle details for the user's registration from a local cache, and calls the DVLA
 * service only when the cache looks stale. GetDVLAInfo decides whether to refresh, GetInfoFromApi
 * writes whatever it learns into the database, and GetDVLAInfo then rereads the cached row to
 * return it.
 */
using jalvivo.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace jalvivo.Services
{
    /// <summary>
    /// Some information on the DVLA API can be found here: https://developer-portal.driver-vehicle-licensing.api.gov.uk/apis/vehicle-enquiry-service/vehicle-enquiry-service-description.html#vehicle-service-vehicle-enquiry
    /// NOTE: At present if you request details on a registration number that is not in the system you get a 404 response code back
    /// </summary>
    public class DVLAService : APIConnector
    {
        /// <summary>
        /// Returns false when there is no network or the service answers with a code other than 200
        /// or 400, and true otherwise.
        /// </summary>
        private async Task<bool> GetInfoFromApi()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                //no internet
                return false;
            }

            // With no registration, an empty DVLAInfo is cached and the service is not called.
            if (String.IsNullOrEmpty(App.User.RegistrationNumber))
            {
                var dvlaInfo = new DVLAInfo();
                await App.Database.SaveDVLAInfo(dvlaInfo);
                return true;
            }

            // Doubled braces are literal in string.Format, so a registration of AB12CDE gives
            // {"registrationNumber": "AB12CDE"}.
            string json = (string.Format("{{\"registrationNumber\": \"{0}\"}}", App.User.RegistrationNumber));


            var apiResponse = await ExternalAPICall(AppConstants.DVLAUrl, "DVLA", json, "YOUR_DVLA_API_KEY");
            if (apiResponse.ResponseCode == "200")
            {
                DVLAInfo dVLAInfo = JsonConvert.DeserializeObject<DVLAInfo>(apiResponse.Response);
                if (dVLAInfo != null)
                {
                    await App.Database.SaveDVLAInfo(dVLAInfo);
                    return true;
                }
            }
            else if(apiResponse.ResponseCode == "400")
            {
                //In DVLAs database but not in the right format, so these need to filtering out
                var dvlaInfo = new DVLAInfo() { RegistrationNumber = App.User.RegistrationNumber, TaxStatus = "INVALID" };
                await App.Database.SaveDVLAInfo(dvlaInfo);
                return true;
            }
            else
            {
                //DVLA error, so dont save
                return false;
            }
            // Reached when a 200 body deserializes to null: nothing is saved, yet true is
            // returned.
            return true;
        }

        /// <summary>
        /// The caller's flag can only add a refresh, never suppress one. A missing check record, no
        /// cached row, a changed registration, a past MOT or tax date, or a bad field each force a
        /// refresh too.
        /// </summary>
        public async Task<DVLAInfo> GetDVLAInfo(bool refreshFromAPI)
        {
            var ret = await App.Database.GetDVLAInfo();
            var apiCheck = await App.Database.GetAPICheck("dvla");
            if (apiCheck == null)
            {
                apiCheck = new LastAPICheck() { Api = "dvla", Date = DateTime.MinValue };
                refreshFromAPI = true;
            }
            else
            {
                // A check stamped six days ago is earlier than now minus five days, so it
                // refreshes; one stamped four days ago does not.
                if (apiCheck.Date < DateTime.Now.AddDays(-5))
                    refreshFromAPI = true;
            }

            if (ret == null)
            {
                refreshFromAPI = true;
            }
            else
            {
                try
                {
                    // Lowercasing and removing spaces makes "AB12 CDE" match "ab12cde"; a null
                    // registration on either side throws into the catch.
                    if (ret.RegistrationNumber.ToLower().Replace(" ", "").Trim() != App.User.RegistrationNumber.ToLower().Replace(" ", "").Trim())
                        refreshFromAPI = true;

                    if (DateTime.Parse(ret.MotExpiryDate) < DateTime.Now)
                        refreshFromAPI = true;

                    if (DateTime.Parse(ret.TaxDueDate) < DateTime.Now)
                        refreshFromAPI = true;
                }
                catch (Exception)
                {
                    refreshFromAPI = true;
                }
            }

            if (refreshFromAPI)
            {
                // GetInfoFromApi's result is not read. The date is stamped anyway, and the reread
                // returns whatever is cached.
                await GetInfoFromApi();
                apiCheck.Date = DateTime.Now;
                await App.Database.SaveLastAPICheck(apiCheck);

                ret = await App.Database.GetDVLAInfo();
            }

            return ret;
        }
    }
}
