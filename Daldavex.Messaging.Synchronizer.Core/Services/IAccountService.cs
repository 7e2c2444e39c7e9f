/*
 * Login contract; it inherits the settable Host from IBaseService.
 */
using Daldavex.Messaging.Synchronizer.Core.Models.Security;

using System.Threading.Tasks;

namespace Daldavex.Messaging.Synchronizer.Core.Services
{
    public interface IAccountService : IBaseService
    {
        Task<AuthenticationResponse> AuthenticateAsync(string username, string password);
    }
}
