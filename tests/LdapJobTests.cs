/*
 * Checks end to end how the LDAP reader is synchronized into the platform, and that both directory
 * readers reject settings left empty. Each pass seeds or reads the platform through the Platform
 * helpers. It then runs an Engine with one SynchronizerSettings object, changing its flags between
 * runs, so each assertion shows what one flag adds. The passes run in order: tester mode, a real
 * sync, a sync with removal, and two readers splitting the directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Daldavex.Messaging.Synchronizer.Core.Utilities;
using Daldavex.Messaging.Synchronizer.Readers.Azure;
using Daldavex.Messaging.Synchronizer.Readers.Azure.Models;
using Daldavex.Messaging.Synchronizer.Readers.LDAP;
using Daldavex.Messaging.Synchronizer.Readers.LDAP.Models;
using Xunit;
using Subscriber = Daldavex.Messaging.Synchronizer.Core.Models.Subscriber;

namespace Daldavex.Messaging.Synchronizer.Tests
{
    public class LdapJobTests
    {
        /// <summary>
        /// SystemIds used as keys into the platform: Ana is seeded before the first sync, while
        /// Bruno only appears once the directory has been synchronized.
        /// </summary>
        private const string Ana = "6f1c2a8e-3b4d-4e5f-8a9b-0c1d2e3f4a5b";
        private const string Bruno = "7a2d3b9f-4c5e-4f60-9bac-1d2e3f405b6c";

        /// <summary>
        /// Builds a fresh Engine and reader on every call, so flags changed on the shared settings
        /// between calls take effect on the next run.
        /// </summary>
        private static async Task SynchronizeAsync(SynchronizerSettings settings)
        {
            var engine = new Engine(new AccountService(settings.Host), new SubscribersService(settings.Host), settings);
            engine.RegisterReader(new LDAPReader(Platform.Configuration("ldap-reader-settings.json")));
            await engine.SynchronizeSubscribersAsync();
        }

        [Fact]
        public async Task DirectoryIsSynchronizedIntoThePlatform()
        {
            // Seeds one Manual subscriber and two LDAP-owned ones; "gone" is missing from the
            // directory, as the removal pass later shows.
            var service = await Platform.ResetAsync(
                (SubscriptionMethods.Manual, new List<Subscriber> { new Subscriber { SystemId = "manual", Name = "Manual" } }),
                (SubscriptionMethods.SynchronizerLDAP, new List<Subscriber>
                {
                    new Subscriber { SystemId = "gone", Name = "Gone" },
                    new Subscriber { SystemId = Ana, Name = "Ana Torres", Email = "ana.torres@daldavex.test", JobTitle = "Old title", PhoneNumber = "+34600111222" }
                }));
            var settings = Platform.Settings(SynchronizerSettings.SubscriptionMethodOptions.Ldap);

            var logger = new CapturingLogger();
            // Engine.Logger is static, so it is swapped to capture output and set back to a
            // console logger once the tester run ends.
            Engine.Logger = logger;
            // A chained assignment that turns tester mode and detailed logging on together.
            settings.Tester = settings.EnableDetailedLogging = true;
            await SynchronizeAsync(settings);
            Engine.Logger = new ConsoleLogger();
            var unchanged = await Platform.BySystemIdAsync(service);
            Assert.Equal("Old title", unchanged[Ana].JobTitle);
            // Still 3 subscribers and the old title, so tester mode only logs and writes nothing.
            Assert.Equal(3, unchanged.Count);
            // The 2 are the directory entries the platform doesn't hold yet; the table header
            // shows detailed logging without a SubscriptionMethod column.
            Assert.Contains("Registering 2 subscribers -TESTING-", logger.Text.ToString());
            Assert.Contains("| SystemId ", logger.Text.ToString());
            Assert.DoesNotContain("SubscriptionMethod", logger.Text.ToString());

            settings.Tester = settings.EnableDetailedLogging = false;
            await SynchronizeAsync(settings);
            var subscribers = await Platform.BySystemIdAsync(service);
            Assert.Equal("Engineer", subscribers[Ana].JobTitle);
            Assert.Equal("bdiaz@daldavex.test", subscribers[Bruno].Email);
            Assert.Equal(SubscriptionMethods.SynchronizerLDAP, subscribers[Bruno].SubscriptionMethod);
            // 5 = the 3 seeded subscribers plus the 2 new directory entries, the only ones the
            // tester run reported.
            Assert.Equal(5, subscribers.Count);

            // With removal allowed, the LDAP-owned "gone" is deleted while the Manual subscriber
            // is kept; 5 - 1 = 4.
            settings.AllowRemoval = true;
            await SynchronizeAsync(settings);
            subscribers = await Platform.BySystemIdAsync(service);
            Assert.False(subscribers.ContainsKey("gone"));
            Assert.True(subscribers.ContainsKey("manual"));
            Assert.Equal(4, subscribers.Count);

            // "manual" has no email; two readers share the directory, each removing nothing of the other's.
            settings.ComparisonFields = new List<string> { "Email" };
            var engine = new Engine(new AccountService(settings.Host), new SubscribersService(settings.Host), settings);
            // The two filters split the person entries into those with and without a mail
            // attribute, so each reader sees a disjoint half.
            foreach (var filter in new[] { "(mail=*)", "(!(mail=*))" })
            {
                var readerSettings = LDAPSettings.BuildFromFile(Platform.Configuration("ldap-reader-settings.json"));
                readerSettings.SearchFilter = $"(&(objectClass=person){filter})";
                engine.RegisterReader(new LDAPReader(readerSettings));
            }
            await engine.SynchronizeSubscribersAsync();
            // Still 4, so neither reader removed the other's entries.
            Assert.Equal(4, (await Platform.BySystemIdAsync(service)).Count);
        }

        [Fact]
        public void ReaderSettingLeftEmptyIsRequired()
        {
            // The required setting left empty is named in the exception message.
            var ldap = Assert.Throws<InvalidDataException>(() => new LDAPReader(new LDAPSettings { Path = "dc=daldavex,dc=test" }));
            Assert.Equal("Host setting is required", ldap.Message);

            var azure = Assert.Throws<InvalidDataException>(() => new AzureADGraphReader(new AzureADSettings { TenantId = "tenant", ClientSecret = "secret" }));
            Assert.Equal("ClientId setting is required", azure.Message);
        }
    }
}
