/*
 * Declares fetching a list of Score records, taking a forceApi flag, together with the DateTime of
 * their last refresh.
 */
using System.Threading.Tasks;
using jalvivo.Models;
using System.Collections.Generic;
using System;

namespace jalvivo.Services
{
    public interface IScoreService
    {
        Task<(List<Score> score, DateTime lastRefreshDate)> GetScores(bool forceApi);
    }
}
