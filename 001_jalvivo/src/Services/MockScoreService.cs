/*
 * Stands in for score loading by returning an empty score list stamped with the current time,
 * whatever forceApi says.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalvivo.Models;

namespace jalvivo.Services
{
    public class MockScoreService : IScoreService
    {
        public Task<(List<Score> score, DateTime lastRefreshDate)> GetScores(bool forceApi)
        {
            return Task.FromResult((new List<Score>(), DateTime.Now));
        }
    }
}
