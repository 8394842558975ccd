/*
 * Declares fetching the battery level as a string, taking a forceApi flag, together with its last
 * refresh DateTime.
 */
using System.Threading.Tasks;
using System;

namespace jalvivo.Services
{
    public interface IBatteryService
    {
        Task<(string batteryLevel, DateTime lastRefreshDate)> GetBatteryLevel(bool forceApi);
    }
}
