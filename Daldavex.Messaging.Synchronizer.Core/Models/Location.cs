/*
 * Id and display name of one location listed after login.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Models
{
    public class Location
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
