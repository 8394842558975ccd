using System;
using System.Threading.Tasks;
using jalvivo.Models;
using Newtonsoft.Json.Linq;

namespace jalvivo.Services
{
    /// <summary>
    /// The Smartbox battery level, asked of the server each time. When the call fails the level is
    /// null, which callers read as "keep what you have", with the time of the last good reading.
    /// </summary>
    public class BatteryService : APIConnector, IBatteryService
    {
        public async Task<(string batteryLevel, DateTime lastRefreshDate)> GetBatteryLevel(bool forceApi)
        {
            var lastCheck = await App.Database.GetAPICheck("battery") ?? new LastAPICheck { Api = "battery", Date = DateTime.MinValue };

            var response = await APICall($"api/mobileappv2/battery?itxAppId={App.User.Token}", "battery");
            if (response.ResponseCode != "200")
                return (null, lastCheck.Date);

            lastCheck.Date = DateTime.Now;
            await App.Database.SaveLastAPICheck(lastCheck);
            return ((string)JObject.Parse(response.Response)["BatteryLevel"], lastCheck.Date);
        }
    }
}
