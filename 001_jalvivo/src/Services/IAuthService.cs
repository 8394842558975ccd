/*
 * Declares Register, taking a surname, an email, a reg string and a policyholder flag;
 * RegisterFinal, taking a verification code; and Logout. Both register calls return a bool paired
 * with an APIResponse.
 */
using System.Threading.Tasks;

namespace jalvivo.Services
{
    public interface IAuthService
    {
        Task<(bool retVal, APIResponse response)> Register(string surname, string email, string reg, bool isPolicyHolder);
        Task<(bool retVal, APIResponse response)> RegisterFinal(string verificationCode);
        Task<bool> Logout(bool callAPI, bool goToHome);
    }
}
