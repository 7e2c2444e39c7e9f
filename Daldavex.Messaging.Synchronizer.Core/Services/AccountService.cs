/*
 * Logs in by posting the username and password as JSON to api/account/login through the client
 * inherited from BaseService, then returns the deserialized AuthenticationResponse. An HTTP 401,
 * or a body whose Status is Failure, becomes UnauthorizedException.
 */
using Daldavex.Messaging.Synchronizer.Core.Exceptions;
using Daldavex.Messaging.Synchronizer.Core.Models.Security;

using RestSharp;
using System.Net;
using System.Threading.Tasks;

namespace Daldavex.Messaging.Synchronizer.Core.Services
{
    public class AccountService : BaseService, IAccountService
    {
        public AccountService(string host) : base(host) { }

        public async Task<AuthenticationResponse> AuthenticateAsync(string username, string password)
        {
            var request = new RestRequest("api/account/login", Method.POST);

            request.AddJsonBody(new UserLogin
            {
                Username = username,
                Password = password
            });

            // No other status codes are checked, so a server or network error returns whatever
            // Data was deserialized.
            var response = await this.RestClient.ExecuteAsync<AuthenticationResponse>(request);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedException();
            }

            // The null check is needed because Data is null when no body could be deserialized.
            if (response.Data != null && response.Data.Status == LoginStatus.Failure)
            {
                throw new UnauthorizedException();
            }

            return response.Data;
        }
    }
}
