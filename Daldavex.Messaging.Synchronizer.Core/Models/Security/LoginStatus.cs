/*
 * Login outcome; Failure is zero, so it is the default value.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Models.Security
{
    public enum LoginStatus
    {
        Failure,
        Success,
        RequiresVerification
    }
}
