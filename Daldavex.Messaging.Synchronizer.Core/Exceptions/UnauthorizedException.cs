/*
 * Coded exception whose Code is always 401, with no message.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Exceptions
{
    public class UnauthorizedException : CustomException
    {
        public UnauthorizedException() : base(401) { }
    }
}
