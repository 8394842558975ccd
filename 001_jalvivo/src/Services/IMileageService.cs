/*
 * Declares fetching a list of Mileage records, taking a forceApi flag, together with the DateTime
 * of their last refresh.
 */
using jalvivo.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace jalvivo.Services
{
    public interface IMileageService
    {
        Task<(List<Mileage> milage, DateTime lastRefreshDate)> GetMilages(bool forceApi);
    }
}
