/*
 * Declares fetching a ContactsResponse, taking a forceApi flag, together with a DateTime that
 * marks its last refresh.
 */
using jalvivo.Models;
using System;
using System.Threading.Tasks;

namespace jalvivo.Interfaces
{
    public interface IContactsService
    {
        Task<(ContactsResponse contacts, DateTime lastRefreshDate)> GetContacts(bool forceApi);
    }
}
