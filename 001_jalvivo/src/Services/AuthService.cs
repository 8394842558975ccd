using System;
using System.Threading.Tasks;
using jalvivo.Models;
using Newtonsoft.Json;

namespace jalvivo.Services
{
    /// <summary>
    /// Sign-up in two steps: Register sends the policy details and the server emails a code;
    /// RegisterFinal sends that code and gets the user's token. Logout clears the local data.
    /// </summary>
    public class AuthService : APIConnector, IAuthService
    {
        public async Task<(bool retVal, APIResponse response)> Register(string surname, string email, string reg, bool isPolicyHolder)
        {
            var resource = $"api/mobileappv2/register?surname={Uri.EscapeDataString(surname)}&email={Uri.EscapeDataString(email)}" +
                           $"&registrationNumber={Uri.EscapeDataString(reg)}&isPolicyHolder={isPolicyHolder}";
            var response = await APICall(resource, "register");

            if (response.ResponseCode != "200")
                return (false, response);

            App.User.Status = "registrationstarted";
            await App.Database.SaveUser();
            return (true, response);
        }

        public async Task<(bool retVal, APIResponse response)> RegisterFinal(string verificationCode)
        {
            var resource = $"api/mobileappv2/verify?surname={Uri.EscapeDataString(App.User.Surname)}&email={Uri.EscapeDataString(App.User.Email)}" +
                           $"&registrationNumber={Uri.EscapeDataString(App.User.RegistrationNumber)}&code={Uri.EscapeDataString(verificationCode)}";
            var response = await APICall(resource, "verify");

            if (response.ResponseCode != "200")
                return (false, response);

            var details = JsonConvert.DeserializeObject<User>(response.Response);
            App.User.Token = details.Token;
            App.User.BranchCode = details.BranchCode;
            App.User.SupportNumber = details.SupportNumber;
            App.User.RenewalNumber = details.RenewalNumber;
            App.User.Status = "verified";
            await App.Database.SaveUser();
            return (true, response);
        }

        /// <summary>
        /// App.User is replaced before the first await, so a caller that does not wait sees the
        /// new user at once. With goToHome the shell is rebuilt for the signed-out user.
        /// </summary>
        public async Task<bool> Logout(bool callAPI, bool goToHome)
        {
            var token = App.User.Token;
            App.User = new User();

            if (callAPI && !string.IsNullOrEmpty(token))
            {
                await APICall($"api/mobileappv2/logout?itxAppId={token}", "logout");
            }

            await App.Database.ClearAllTables();

            if (goToHome)
            {
                App.UpdateShell();
            }

            return true;
        }
    }
}
