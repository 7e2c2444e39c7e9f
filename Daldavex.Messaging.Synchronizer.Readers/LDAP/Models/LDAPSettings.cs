using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace Daldavex.Messaging.Synchronizer.Readers.LDAP.Models
{
    public class LDAPSettings
    {
        /// <summary>
        /// The LDAP Subscriber model reads its fields by these attribute names, so a custom
        /// userAttributes list needs to keep the ones it maps.
        /// </summary>
        private const string DefaultUserAttributes = "objectSid,objectGUID,title,mail,displayName,telephoneNumber,sAMAccountName";
        /// <summary>
        /// Matches entries whose object classes include both user and person; the reader applies it
        /// to the whole subtree below Path.
        /// </summary>
        private const string DefaultSearchFilter = "(&(objectClass=user)(objectClass=person))";
        
        public string Host { get; set; }
        
        /// <summary>
        /// 389 is the standard LDAP port; both builders also use it when the port is missing,
        /// unparsable or 0.
        /// </summary>
        public int Port { get; set; } = 389;
        
        public string Path { get; set; }
        
        public string Username { get; set; }
        
        public string Password { get; set; }
        
        /// <summary>
        /// Default for settings created directly; both builders assign their own value.
        /// </summary>
        public string[] UserAttributes { get; set; } = DefaultUserAttributes.Split(',');
        
        public string SearchFilter { get; set; } = DefaultSearchFilter;

        public string Domain { get; set; }
        
        /// <summary>
        /// Only a missing key falls back to the default filter or attribute list; an empty value is
        /// kept as is. Split does not trim, so "mail, title" requests " title" with a leading
        /// space.
        /// </summary>
        public static LDAPSettings BuildFromFile(string configurationsFilePath = "Configuration/ldap-reader-settings.json")
        {
            if (!File.Exists(configurationsFilePath))
            {
                throw new FileNotFoundException("Configurations file not found", configurationsFilePath);
            }

            var config = new ConfigurationBuilder()
                .AddJsonFile(configurationsFilePath)
                .Build();

            // For example, "636" gives 636, while a missing value, "abc" or "0" gives 389.
            if (!int.TryParse(config["port"], out var port) || port == 0)
            {
                port = 389;
            }

            return new LDAPSettings
            {
                Host = config["host"],
                Port = port,
                Path = config["path"],
                Username = config["username"],
                Password = config["password"],
                SearchFilter = config["searchFilter"] ?? DefaultSearchFilter,
                UserAttributes = config["userAttributes"]?.Split(',') ?? DefaultUserAttributes.Split(','),
                Domain = config["domain"]
            };
        }
        
        /// <summary>
        /// Applies the same defaults as BuildFromFile to reader_-prefixed variables; unset ones
        /// come back null, and LDAPReader checks Host and Path later.
        /// </summary>
        public static LDAPSettings BuildFromEnvironmentVariables()
        {
            if (!int.TryParse(Environment.GetEnvironmentVariable("reader_port"), out var port) || port == 0)
            {
                port = 389;
            }

            return new LDAPSettings
            {
                Host = Environment.GetEnvironmentVariable("reader_host"),
                Port = port,
                Path = Environment.GetEnvironmentVariable("reader_Path"),
                Username = Environment.GetEnvironmentVariable("reader_username"),
                Password = Environment.GetEnvironmentVariable("reader_password"),
                SearchFilter = Environment.GetEnvironmentVariable("reader_searchFilter") ?? DefaultSearchFilter,
                UserAttributes = Environment.GetEnvironmentVariable("reader_userAttributes")?.Split(',') ?? DefaultUserAttributes.Split(','),
                Domain = Environment.GetEnvironmentVariable("reader_domain")
            };
        }
    }
}
