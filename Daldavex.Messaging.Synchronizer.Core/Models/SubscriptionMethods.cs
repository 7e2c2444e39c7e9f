/*
 * Numeric codes for how a subscriber was added, with a parser that accepts either the digit or the
 * name.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Models
{
    public class SubscriptionMethods
    {
        public const short Manual = 0;
        public const short Import = 1;
        public const short SynchronizerAzureAD = 2;
        public const short SynchronizerLDAP = 3;

        /// <summary>
        /// The match is case-sensitive: "manual", null, or any unknown text returns -1. The names
        /// "AzureAD" and "LDAP" map to the Synchronizer constants.
        /// </summary>
        public static short Parse(string subscriptionMethod)
        {
            switch (subscriptionMethod)
            {
                case "0":
                case "Manual":
                    return SubscriptionMethods.Manual;
                case "1":
                case "Import":
                    return SubscriptionMethods.Import;
                case "2":
                case "AzureAD":
                    return SubscriptionMethods.SynchronizerAzureAD;
                case "3":
                case "LDAP":
                    return SubscriptionMethods.SynchronizerLDAP;
                default:
                    return -1;
            }
        }
    }
}
