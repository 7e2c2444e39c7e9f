/*
 * Loads user records from a Microsoft Graph tenant and turns them into core subscribers. Each
 * constructor fills the settings from environment variables, a JSON file or a given object, then
 * calls InitializeReader. InitializeReader checks the credentials and builds a Graph client whose
 * authentication callback fetches an app-only token before each request. QuerySubscribersAsync
 * reads every user in the tenant or, when a group id is set, that group's members. It follows
 * Graph's paged results until none are left and passes the collected objects to the Azure
 * Subscriber model for mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static Daldavex.Messaging.Synchronizer.Core.Engine;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Reader;
using Daldavex.Messaging.Synchronizer.Readers.Azure.Models;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Subscriber = Daldavex.Messaging.Synchronizer.Readers.Azure.Models.Subscriber;

namespace Daldavex.Messaging.Synchronizer.Readers.Azure
{
    public class AzureADGraphReader : ISubscribersReader
    {
        /// <summary>
        /// Fixed at construction; at query time, its GroupId decides which of the two queries runs.
        /// </summary>
        private readonly AzureADSettings _settings;
        /// <summary>
        /// Set once by InitializeReader; every query goes through this client.
        /// </summary>
        private GraphServiceClient _graphServiceClient;

        public AzureADGraphReader()
        {
            _settings = AzureADSettings.BuildFromEnvironmentVariables();
            InitializeReader();
        }

        public AzureADGraphReader(string configurationsFilePath)
        {
            _settings = AzureADSettings.BuildFromFile(configurationsFilePath);
            InitializeReader();
        }

        public AzureADGraphReader(AzureADSettings settings)
        {
            _settings = settings;
            InitializeReader();
        }

        /// <summary>
        /// Throws InvalidDataException before any network work when ClientId, ClientSecret or
        /// TenantId is null or empty; GroupId is optional.
        /// </summary>
        private void InitializeReader()
        {
            if (string.IsNullOrEmpty(_settings.ClientId))
            {
                throw new InvalidDataException("ClientId setting is required");
            }

            if (string.IsNullOrEmpty(_settings.ClientSecret))
            {
                throw new InvalidDataException("ClientSecret setting is required");
            }

            if (string.IsNullOrEmpty(_settings.TenantId))
            {
                throw new InvalidDataException("TenantId setting is required");
            }

            Logger.WriteLine("| INFO | AzureADGraphReader > InitializeReader > Authenticating azure client...");
            // Build only configures the confidential client with the secret and tenant; no token
            // is requested here, so wrong credentials surface on the first query rather than in
            // the constructor.
            var confidentialClientApplication = ConfidentialClientApplicationBuilder
                .Create(_settings.ClientId)
                .WithClientSecret(_settings.ClientSecret)
                .WithTenantId(_settings.TenantId)
                .Build();
            Logger.WriteLine("| INFO | AzureADGraphReader > InitializeReader > Azure client authenticated");

            // The callback runs for each request the Graph client sends, including every next-page
            // request, and sets a Bearer header from a client-credentials token.
            _graphServiceClient = new GraphServiceClient(new DelegateAuthenticationProvider(
                async requestMessage =>
                {
                    Logger.WriteLine("| INFO | AzureADGraphReader > InitializeReader > Getting azure graph token...");
                    // The ".default" scope asks for the application permissions already granted to
                    // the app for Graph, as there is no signed-in user.
                    var result = await confidentialClientApplication.AcquireTokenForClient(new[] {"https://graph.microsoft.com/.default"}).ExecuteAsync();
                    Logger.WriteLine("| INFO | AzureADGraphReader > InitializeReader > Azure graph token obtained");
                    
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
                }));
        }
        
        public async Task<List<Core.Models.Subscriber>> QuerySubscribersAsync()
        {
            // A non-empty GroupId switches to the group-members query; otherwise the whole user
            // directory is read.
            if (!string.IsNullOrEmpty(_settings.GroupId))
            {
                return await QuerySubscribersFromGroupAsync();
            }
            
            Logger.WriteLine("| INFO | AzureADGraphReader > QuerySubscribersAsync > Querying...");
            var usersCollectionPage = await _graphServiceClient.Users
                .Request()
                .GetAsync();

            var directoryUsers = new List<DirectoryObject>();
            
            do
            {
                directoryUsers.AddRange(usersCollectionPage);

                // The next page is fetched only when Graph returned a next link, and the loop also
                // stops if that page comes back empty; for example, pages of 100, 100 and 37 users
                // give 237 entries from three requests.
                if ((usersCollectionPage.NextPageRequest != null) && (usersCollectionPage = await usersCollectionPage.NextPageRequest.GetAsync()).Count > 0)
                {
                    continue;
                }

                break;
            } while (true);

            Logger.WriteLine($"| INFO | AzureADGraphReader > QuerySubscribersAsync > {directoryUsers.Count} subscribers found");
            // The logged count is of raw directory objects, before mapping.
            return Subscriber.MakeMany(directoryUsers);
        }
        
        /// <summary>
        /// Uses the same paging loop as the tenant-wide query but over the group's Members, which
        /// Graph types as directory objects and which can include non-user objects such as nested
        /// groups; the mapper turns those into null entries.
        /// </summary>
        private async Task<List<Core.Models.Subscriber>> QuerySubscribersFromGroupAsync()
        {
            Logger.WriteLine("| INFO | AzureADGraphReader > QuerySubscribersFromGroupAsync > Querying...");
            var usersCollectionPage = await _graphServiceClient.Groups[_settings.GroupId]
                .Members
                .Request()
                .GetAsync();

            var directoryUsers = new List<DirectoryObject>();
            
            do
            {
                directoryUsers.AddRange(usersCollectionPage);

                if ((usersCollectionPage.NextPageRequest != null) && (usersCollectionPage = await usersCollectionPage.NextPageRequest.GetAsync()).Count > 0)
                {
                    continue;
                }

                break;
            } while (true);

            Logger.WriteLine($"| INFO | AzureADGraphReader > QuerySubscribersFromGroupAsync > {directoryUsers.Count} subscribers found");
            return Subscriber.MakeMany(directoryUsers);
        }
    }
}
