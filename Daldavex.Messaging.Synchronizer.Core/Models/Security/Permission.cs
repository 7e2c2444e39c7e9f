/*
 * Permission entry as two strings, received in the login response.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Models.Security
{
    public class Permission
    {
        public string M { get; set; }
        public string D { get; set; }
    }
}
