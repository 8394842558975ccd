/*
 * Declares fetching the list of journeys, taking a forceApi flag, with their last refresh time,
 * and fetching the JourneyParts for a given Journey.
 */
using jalvivo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public interface IJourneyService
    {
        Task<(List<Journey> journeys, DateTime lastRefreshDate)> GetJourneys(bool forceApi);
        Task<JourneyParts> GetJourneyParts(Journey journey);
    }
}
