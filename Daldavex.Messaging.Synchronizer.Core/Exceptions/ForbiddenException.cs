/*
 * Coded exception whose Code is always 403, with no message.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Exceptions
{
    public class ForbiddenException : CustomException
    {
        public ForbiddenException() : base(403) { }
    }
}
