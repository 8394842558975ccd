/*
 * Declares registering an untyped token with a tags string, returning a bool result, and
 * asynchronously setting a badge count.
 */
using System.Threading.Tasks;

namespace jalvivo.Interfaces
{
    public interface IFluxPushRegistration
    {
        Task<bool> registerWithFluxServer(object token, string tags);
        Task SetBadgeCount(int count);
    }
}
