/*
 * Runs the engine end to end with the Azure AD Graph reader against a freshly reset platform, once
 * over the whole directory and once limited to one group. Each run then reads the stored
 * subscribers back, keyed by SystemId.
 */
using System.IO;
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Daldavex.Messaging.Synchronizer.Readers.Azure;
using Xunit;

namespace Daldavex.Messaging.Synchronizer.Tests
{
    /// <summary>
    /// Runs against the Graph stand-in, which HTTPS_PROXY and SSL_CERT_FILE point to.
    /// </summary>
    public class AzureAdJobTests
    {
        /// <summary>
        /// The service returned is the one from Platform.ResetAsync, not the one passed to the
        /// engine; the assertions read back through it.
        /// </summary>
        private static async Task<SubscribersService> SynchronizeAsync(string readerSettingsFile)
        {
            var service = await Platform.ResetAsync();
            var settings = Platform.Settings(SynchronizerSettings.SubscriptionMethodOptions.AzureAd);
            var engine = new Engine(new AccountService(settings.Host), new SubscribersService(settings.Host), settings);
            engine.RegisterReader(new AzureADGraphReader(readerSettingsFile));
            await engine.SynchronizeSubscribersAsync();
            return service;
        }

        [Fact]
        public async Task AllUsersAreSynchronizedAcrossPages()
        {
            var service = await SynchronizeAsync(Platform.Configuration("azuread-reader-settings.json"));

            var subscribers = await Platform.BySystemIdAsync(service);
            // With the Graph proxy serving two users a page, five subscribers means the reader
            // followed @odata.nextLink across three pages (2, 2, 1).
            Assert.Equal(5, subscribers.Count);
            Assert.All(subscribers.Values, s => Assert.Equal(SubscriptionMethods.SynchronizerAzureAD, s.SubscriptionMethod));
            Assert.Equal("+34910000002", subscribers["a1b2c3d4-0002-4000-8000-000000000002"].PhoneNumber);
        }

        [Fact]
        public async Task OnlyTheGroupsUsersAreSynchronized()
        {
            var readerSettings = Path.GetTempFileName();
            // The Replace only takes effect if the file spells "groupId": "" with exactly that
            // spacing; otherwise the copy is unchanged.
            File.WriteAllText(readerSettings, File.ReadAllText(Platform.Configuration("azuread-reader-settings.json"))
                .Replace("\"groupId\": \"\"", "\"groupId\": \"b1c2d3e4-0001-4000-8000-000000000001\""));
            var service = await SynchronizeAsync(readerSettings);
            File.Delete(readerSettings);

            var subscribers = await Platform.BySystemIdAsync(service);
            Assert.Equal(new[] { "a1b2c3d4-0001-4000-8000-000000000001", "a1b2c3d4-0004-4000-8000-000000000004" }, subscribers.Keys);
            Assert.Equal("Gloria Sanchez", subscribers["a1b2c3d4-0004-4000-8000-000000000004"].Name);
        }
    }
}
