using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalvivo.Models;

namespace jalvivo.Services
{
    /// <summary>
    /// Test double for IJourneyService: one journey a day for the last three days, each with the
    /// same short route, and no API or database use.
    /// </summary>
    public class MockJourneyService : IJourneyService
    {
        public Task<(List<Journey> journeys, DateTime lastRefreshDate)> GetJourneys(bool forceApi)
        {
            var journeys = new List<Journey>();
            for (int i = 1; i <= 3; i++)
            {
                journeys.Add(new Journey { Id = $"mock{i}", BoxId = "mockbox", Distance = $"{i * 4.5:0.0}", Duration = TimeSpan.FromMinutes(15 * i), Start = DateTime.Today.AddDays(-i).AddHours(8) });
            }
            return Task.FromResult((journeys, DateTime.Now));
        }

        public Task<JourneyParts> GetJourneyParts(Journey journey)
        {
            var json = "{\"Pt\":[{\"P\":[{\"La\":51.5007,\"Lo\":-0.1246},{\"La\":51.5033,\"Lo\":-0.1195}],\"C\":\"green\",\"M\":\"\",\"E\":false}," +
                       "{\"P\":[{\"La\":51.5033,\"Lo\":-0.1195},{\"La\":51.5079,\"Lo\":-0.1281}],\"C\":\"red\",\"M\":\"Harsh braking\",\"E\":false}]}";
            return Task.FromResult(new JourneyParts { JourneyId = journey.Id, BoxId = journey.BoxId, JourneyJSON = json });
        }
    }
}
