/*
 * Maps Graph directory objects onto core subscriber records.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graph;

namespace Daldavex.Messaging.Synchronizer.Readers.Azure.Models
{
    public class Subscriber : Core.Models.Subscriber
    {
        public static List<Core.Models.Subscriber> MakeMany(List<DirectoryObject> directoryUsers)
        {
            return directoryUsers.Select(MakeOne).ToList();
        }
        
        /// <summary>
        /// Returns null for any object that is not a User, and MakeMany keeps those nulls in its
        /// list.
        /// </summary>
        public static Core.Models.Subscriber MakeOne(DirectoryObject directoryUser)
        {
            if (!(directoryUser is User user))
            {
                return null;
            }
            
            return new Core.Models.Subscriber
            {
                SystemId = user.Id,
                JobTitle = user.JobTitle,
                Email = user.Mail,
                Name = $"{user.GivenName} {user.Surname}",
                PhoneNumber = string.IsNullOrEmpty(user.MobilePhone) ? user.BusinessPhones.FirstOrDefault() ?? "" : user.MobilePhone
            };
        }
    }
}
