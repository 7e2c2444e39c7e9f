/*
 * Builds the synchronizer's settings from either a JSON configuration file or
 * synchronizer_-prefixed environment variables. Both entry points hand a key lookup to the same
 * private Build, so every key is parsed the same way whichever source supplies it. Missing field
 * lists fall back to the same defaults that the property initializers use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Microsoft.Extensions.Configuration;

namespace Daldavex.Messaging.Synchronizer.Core
{
    /// <summary>
    /// Synchronizer settings: the platform's host and credentials, the subscription method given to
    /// new subscribers, and the fields used to match and to compare subscribers.
    /// </summary>
    public class SynchronizerSettings
    {
        private const string DefaultComparisonFields = "SystemId";
        private const string DefaultSynchronizationFields = "SystemId,Name,Email,CountryCode,PhoneNumber,Area,JobTitle";

        /// <summary>
        /// Subscription methods that register a reader.
        /// </summary>
        public static class SubscriptionMethodOptions
        {
            public const short AzureAd = SubscriptionMethods.SynchronizerAzureAD;
            public const short Ldap = SubscriptionMethods.SynchronizerLDAP;
        }

        public string Host { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public short SubscriptionMethod { get; set; }

        public List<string> ComparisonFields { get; set; } = DefaultComparisonFields.Split(',').ToList();

        public List<string> SynchronizationFields { get; set; } = DefaultSynchronizationFields.Split(',').ToList();

        public bool AllowRemoval { get; set; }

        public bool Tester { get; set; }

        public bool EnableDetailedLogging { get; set; }

        public static SynchronizerSettings BuildFromFile(string configurationsFilePath = "Configuration/application-settings.json")
        {
            if (!File.Exists(configurationsFilePath))
            {
                throw new FileNotFoundException("Configurations file not found", configurationsFilePath);
            }

            var config = new ConfigurationBuilder()
                .AddJsonFile(configurationsFilePath)
                .Build();

            // Keys are looked up by name at the JSON's top level, where
            // Microsoft.Extensions.Configuration matches them without regard to case.
            return Build(key => config[key]);
        }

        public static SynchronizerSettings BuildFromEnvironmentVariables()
        {
            // Each key gets the prefix, so host is read from synchronizer_host. On Linux,
            // environment variable names are case-sensitive, so camel-cased keys such as
            // synchronizer_subscriptionMethod must be spelled exactly.
            return Build(key => Environment.GetEnvironmentVariable($"synchronizer_{key}"));
        }

        /// <summary>
        /// The field lists are comma-separated; a boolean is false unless its value reads true.
        /// </summary>
        private static SynchronizerSettings Build(Func<string, string> setting)
        {
            // Only a null value falls back to a default list: an empty string splits into a single
            // empty entry, and entries are not trimmed, so "SystemId, Email" keeps " Email".
            // bool.TryParse ignores case, so "TRUE" counts, while "yes" or a missing key gives
            // false.
            return new SynchronizerSettings
            {
                Host = setting("host"),
                Username = setting("username"),
                Password = setting("password"),
                SubscriptionMethod = SubscriptionMethods.Parse(setting("subscriptionMethod")),
                ComparisonFields = (setting("comparisonFields") ?? DefaultComparisonFields).Split(',').ToList(),
                SynchronizationFields = (setting("synchronizationFields") ?? DefaultSynchronizationFields).Split(',').ToList(),
                AllowRemoval = bool.TryParse(setting("allowRemoval"), out var allowRemoval) && allowRemoval,
                Tester = bool.TryParse(setting("tester"), out var tester) && tester,
                EnableDetailedLogging = bool.TryParse(setting("enableDetailedLogging"), out var enableDetailedLogging) && enableDetailedLogging
            };
        }
    }
}
