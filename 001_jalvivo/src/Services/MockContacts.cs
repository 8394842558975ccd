/*
 * Returns a newly constructed ContactsResponse stamped with the current time, whatever forceApi
 * is; the async method never awaits, so it completes synchronously.
 */
using System;
using System.Threading.Tasks;
using jalvivo.Interfaces;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using Newtonsoft.Json;

namespace jalvivo.Services {
    public class MockContacts : IContactsService {
        public async Task<(ContactsResponse contacts , DateTime lastRefreshDate)> GetContacts(bool forceApi)
        {
            var contacts = new ContactsResponse();


            return (contacts, DateTime.Now);
        }
    }
}
