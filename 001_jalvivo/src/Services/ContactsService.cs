/*
 * GetContacts first decides whether to call the server, using the "contacts" last-check row. A 200
 * reply is stored and its check time stamped. Either way it returns whatever the database holds,
 * with the time of the last good fetch.
 */
using System;
using System.Threading.Tasks;
using jalvivo.Interfaces;
using jalvivo.Models;
using Newtonsoft.Json;

namespace jalvivo.Services
{
    /// <summary>
    /// The branch's contact details, cached in the database and fetched again when forced or
    /// when the last check is over an hour old.
    /// </summary>
    public class ContactsService : APIConnector, IContactsService
    {
        public async Task<(ContactsResponse contacts, DateTime lastRefreshDate)> GetContacts(bool forceApi)
        {
            var lastCheck = await App.Database.GetAPICheck("contacts");
            if (lastCheck == null)
            {
                lastCheck = new LastAPICheck { Api = "contacts", Date = DateTime.MinValue };
                // With no check row, the contacts were never fetched, so the call is forced. If
                // that call fails, the returned date stays DateTime.MinValue.
                forceApi = true;
            }
            else if (lastCheck.Date < DateTime.Now.AddHours(-1))
            {
                // E.g. last checked at 9:00 and asked at 10:30: 9:00 is before 9:30, so it fetches
                // again.
                forceApi = true;
            }

            if (forceApi)
            {
                var response = await APICall($"api/mobileappv2/contacts?itxAppId={App.User.Token}", "contacts");
                // On any other code, including "1" for no connection, nothing is saved and
                // lastCheck.Date keeps its old value.
                if (response.ResponseCode == "200")
                {
                    await App.Database.SaveContacts(JsonConvert.DeserializeObject<ContactsResponse>(response.Response));
                    lastCheck.Date = DateTime.Now;
                    await App.Database.SaveLastAPICheck(lastCheck);
                }
            }

            // The contacts are read back from the database even after a fetch, so callers always
            // get the stored copy.
            return (await App.Database.GetContacts(), lastCheck.Date);
        }
    }
}
