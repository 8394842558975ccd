/*
 * Fixed-result IAuthService: Register always reports success with a "200" response and null body
 * without contacting a server, while RegisterFinal and Logout throw NotSupportedException.
 */
using jalvivo.Interfaces;
using System;
using System.Threading.Tasks;

namespace jalvivo.Services {
    public class MockAuthService : IAuthService {

        public Task<(bool retVal,APIResponse response)> Register(string surname, string email, string reg, bool isPolicyHolder)
        {
            var error = new APIResponse("200",null);

            return Task.FromResult((true, error));
        }

        public Task<(bool retVal, APIResponse response)> RegisterFinal(string verificationCode) 
        {
           throw new NotSupportedException();
        }

        public Task<bool> Logout(bool callAPI, bool goToHome) 
        {
            throw new NotSupportedException();
        }
    }
}
