/*
 * Holds the tenant, app credentials and optional group id for the Graph reader, built either from
 * a JSON file or from reader_-prefixed environment variables.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;

namespace Daldavex.Messaging.Synchronizer.Readers.Azure.Models
{
    public class AzureADSettings
    {
        public string TenantId { get; set; }
        
        public string ClientId { get; set; }
        
        public string ClientSecret { get; set; }
        
        /// <summary>
        /// Optional; when null or empty the reader queries all users instead of one group's
        /// members.
        /// </summary>
        public string GroupId { get; set; }
        
        /// <summary>
        /// Existence is checked first so a missing file fails with its path; AddJsonFile then
        /// parses it, and any key absent from the JSON reads as null, which InitializeReader
        /// rejects for the three required values.
        /// </summary>
        public static AzureADSettings BuildFromFile(string configurationsFilePath = "Configuration/azuread-reader-settings")
        {
            if (!File.Exists(configurationsFilePath))
            {
                throw new FileNotFoundException("Configurations file not found", configurationsFilePath);
            }

            var config = new ConfigurationBuilder()
                .AddJsonFile(configurationsFilePath)
                .Build();
            
            return new AzureADSettings
            {
                TenantId = config["tenantId"],
                ClientId = config["clientId"],
                ClientSecret = config["clientSecret"],
                GroupId = config["groupId"]
            };
        }
        
        /// <summary>
        /// Unset variables come back as null; nothing is validated here, as the reader's
        /// InitializeReader does that.
        /// </summary>
        public static AzureADSettings BuildFromEnvironmentVariables()
        {
            return new AzureADSettings
            {
                TenantId = Environment.GetEnvironmentVariable("reader_tenantId"),
                ClientId = Environment.GetEnvironmentVariable("reader_clientId"),
                ClientSecret = Environment.GetEnvironmentVariable("reader_clientSecret"),
                GroupId = Environment.GetEnvironmentVariable("reader_groupId")
            };
        }
    }
}
