/*
 * Returns a fixed battery level of "65" stamped with the current time, whatever forceApi is.
 */
using jalvivo.Interfaces;
using System;
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public class MockBatteryService : IBatteryService
    {
        public Task<(string batteryLevel, DateTime lastRefreshDate)> GetBatteryLevel(bool forceApi)
        {
            return Task.FromResult((65.ToString(),DateTime.Now));
        }
    }
}
