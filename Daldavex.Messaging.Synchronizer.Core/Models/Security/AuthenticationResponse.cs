/*
 * Login result deserialized from api/account/login, carrying a status, a token and the
 * permissions, features and locations granted to the user.
 */
using System.Collections.Generic;

namespace Daldavex.Messaging.Synchronizer.Core.Models.Security
{
    public class AuthenticationResponse
    {
        /// <summary>
        /// AuthenticateAsync throws on Failure, so callers that get a non-null response only see
        /// Success or RequiresVerification.
        /// </summary>
        public LoginStatus Status { get; set; }

        public string Token { get; set; }

        public string Message { get; set; }

        public string TwoFactorType { get; set; }

        public IList<Permission> Permissions { get; set; }

        /// <summary>
        /// Available Module Features (M=Module, F=Feature).
        /// </summary>
        public IList<ModuleFeature> Features { get; set; }

        /// <summary>
        /// Available locations.
        /// </summary>
        public IList<Location> Locations { get; set; }

        public int LastLocationId { get; set; }

        public string UserType { get; set; }
    }
}
