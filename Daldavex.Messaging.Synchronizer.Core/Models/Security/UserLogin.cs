/*
 * Credentials posted as JSON; AuthenticateAsync never sets RememberMe, so it sends false.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Models.Security
{
    public class UserLogin
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }
}
