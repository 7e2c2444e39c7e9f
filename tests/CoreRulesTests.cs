/*
 * Checks settings parsing from a file, that an AccountService's Host can be changed after
 * construction, and what Subscriber.Normalize cleans up.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Xunit;

namespace Daldavex.Messaging.Synchronizer.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void SynchronizerSettingsAreReadFromAFile()
        {
            var file = Path.GetTempFileName();
            // Here tester is "yes", which bool.TryParse rejects, so it reads as false;
            // synchronizationFields and enableDetailedLogging are absent, so the default list and
            // false apply.
            File.WriteAllText(file, "{ \"host\": \"http://platform\", \"subscriptionMethod\": \"AzureAD\", \"comparisonFields\": \"SystemId,Email\", \"allowRemoval\": true, \"tester\": \"yes\" }");
            var settings = SynchronizerSettings.BuildFromFile(file);
            Assert.Equal("http://platform", settings.Host);
            Assert.Equal(SynchronizerSettings.SubscriptionMethodOptions.AzureAd, settings.SubscriptionMethod);
            Assert.Equal(new List<string> { "SystemId", "Email" }, settings.ComparisonFields);
            Assert.Equal(new List<string> { "SystemId", "Name", "Email", "CountryCode", "PhoneNumber", "Area", "JobTitle" }, settings.SynchronizationFields);
            Assert.True(settings.AllowRemoval);
            Assert.False(settings.Tester);
            Assert.False(settings.EnableDetailedLogging);

            File.Delete(file);
            Assert.Throws<FileNotFoundException>(() => SynchronizerSettings.BuildFromFile(file));
        }

        [Fact]
        public async Task HostRepointsAService()
        {
            var settings = Platform.Settings(0);
            // The constructor gets a different address, so a token coming back shows that requests
            // go to the Host set afterwards.
            var service = new AccountService("http://127.0.0.1:9") { Host = settings.Host };
            Assert.NotNull((await service.AuthenticateAsync(settings.Username, settings.Password))?.Token);
        }

        [Fact]
        public void NormalizeDropsNullEntriesAndCutsFields()
        {
            // The null entry is dropped, and the one subscriber comes back with Name trimmed,
            // CountryCode "ESP" cut to "ES" and Id 7 reset to 0.
            var normalized = Subscriber.Normalize(new List<Subscriber> { null, new Subscriber { Id = 7, Name = "  Ana  ", CountryCode = "ESP" } });
            var subscriber = Assert.Single(normalized);
            Assert.Equal("Ana", subscriber.Name);
            Assert.Equal("ES", subscriber.CountryCode);
            Assert.Equal(0, subscriber.Id);
        }
    }
}
