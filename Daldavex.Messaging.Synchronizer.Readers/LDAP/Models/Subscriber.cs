/*
 * Turns one LDAP search entry into a core subscriber, reading attributes by name and formatting
 * objectGUID as a GUID string.
 */
using System;
using Novell.Directory.Ldap;

namespace Daldavex.Messaging.Synchronizer.Readers.LDAP.Models
{
    public class Subscriber : Core.Models.Subscriber
    {
        public static Core.Models.Subscriber MakeOne(LdapEntry ldapEntry, string domain)
        {
            if (ldapEntry == null)
            {
                return null;
            }

            var ldapAttributeSet = ldapEntry.GetAttributeSet();
            
            return new Core.Models.Subscriber
            {
                SystemId = GetAttribute(ldapAttributeSet, "objectGUID"),
                JobTitle = GetAttribute(ldapAttributeSet, "title"),
                Email = GetAttribute(ldapAttributeSet, "mail") ?? $"{GetAttribute(ldapAttributeSet, "sAMAccountName")}@{domain}",
                Name = GetAttribute(ldapAttributeSet, "displayName"),
                PhoneNumber = GetAttribute(ldapAttributeSet, "telephoneNumber")
            };
        }
        
        /// <summary>
        /// Returns null for an absent attribute; only objectGUID is converted from bytes, and every
        /// other attribute is read as its string value.
        /// </summary>
        private static string GetAttribute(LdapAttributeSet ldapAttributeSet, string attributeName)
        {
            if (attributeName == "objectGUID" && ldapAttributeSet.ContainsKey(attributeName))
            {
                // The Guid byte constructor needs exactly 16 bytes and reads the first three
                // fields little-endian, so the text differs from a plain hex dump of the stored
                // bytes.
                return new Guid(ldapAttributeSet.GetAttribute(attributeName).ByteValue).ToString();
            }

            return !ldapAttributeSet.ContainsKey(attributeName)
                ? null
                : ldapAttributeSet.GetAttribute(attributeName).StringValue;
        }
    }
}
