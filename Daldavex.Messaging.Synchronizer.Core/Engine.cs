/*
 * Reads subscriber lists from the registered readers, normalizes and merges them, then reconciles
 * the merged list with the server. Reconciliation authenticates through the account service and
 * hands the token to the subscribers service. It then fetches the existing subscribers and sorts
 * the differences into deletions, updates and registrations. Records are matched on the configured
 * comparison fields, and changes are detected on the synchronization fields. In tester mode the
 * planned changes are only logged. The static Logger is shared by all instances.
 */
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Models.Security;
using Daldavex.Messaging.Synchronizer.Core.Reader;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Daldavex.Messaging.Synchronizer.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Daldavex.Messaging.Synchronizer.Core
{
    public class Engine : IDisposable
    {
        private readonly SynchronizerSettings _settings;
        private readonly IAccountService _accountService;
        private readonly ISubscribersService _subscribersService;
        /// <summary>
        /// Holds readers in registration order, which is the order their subscribers are merged;
        /// Dispose empties it.
        /// </summary>
        private readonly List<ISubscribersReader> _activeReaders = new List<ISubscribersReader>();

        /// <summary>
        /// Static, so replacing it affects every Engine; the constructors put back a console logger
        /// if it was set to null.
        /// </summary>
        public static ISynchronizerLogger Logger { get; set; } = new ConsoleLogger();

        public Engine(IAccountService accountService, ISubscribersService subscribersService) {
            if(Engine.Logger == null) Engine.Logger = new ConsoleLogger();

            _accountService = accountService;
            _subscribersService = subscribersService;
            _settings = SynchronizerSettings.BuildFromEnvironmentVariables();
        }

        public Engine(IAccountService accountService, ISubscribersService subscribersService, SynchronizerSettings settings) {
            if(Engine.Logger == null) Engine.Logger = new ConsoleLogger();

            _settings = settings;
            _accountService = accountService;
            _subscribersService = subscribersService;
        }

        /// <summary>
        /// No duplicate check: a reader registered twice is queried twice, and its subscribers
        /// appear twice in the merged list.
        /// </summary>
        public void RegisterReader(ISubscribersReader reader) { _activeReaders.Add(reader); }

        public void RemoveReader(ISubscribersReader reader) { _activeReaders.Remove(reader); }

        public async Task SynchronizeSubscribersAsync() {
            // The readers' lists are joined and compared once against the whole server list, so
            // one reader's pass does not remove the subscribers of another.
            List<Subscriber> allSubscribers = new List<Subscriber>();
            foreach(var reader in _activeReaders) {
                List<Subscriber> subscribers = await reader.QuerySubscribersAsync();
                // The normalized list replaces the reader's raw list before it is logged and
                // merged.
                subscribers = Subscriber.Normalize(subscribers);

                if(_settings.EnableDetailedLogging) {
                    Engine.Logger.WriteLine("");
                    ConsoleTable.From<Subscriber>(subscribers).Write(Format.Default);
                    Engine.Logger.WriteLine("");
                }

                allSubscribers.AddRange(subscribers);
            }

            // With no readers, nothing is authenticated or fetched. If readers are registered but
            // all return empty lists, every server record that is eligible for removal is deleted.
            if(_activeReaders.Count > 0) {
                await this.SynchronizeSubscribersAsync(allSubscribers);
            }
        }

        public async Task SynchronizeSubscribersAsync(List<Subscriber> subscribers) {
            // Authenticate
            Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > Authenticating {_settings.Username} in {_settings.Host} ...");
            // The token is stored before any subscribers-service call, so the fetch and the later
            // writes all carry it.
            AuthenticationResponse authenticationResponse = await _accountService.AuthenticateAsync(_settings.Username, _settings.Password);
            _subscribersService.Token = authenticationResponse.Token;

            // Fetch subscribers
            Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > Fetching subscribers from server...");
            ResponseModel<List<Subscriber>> existingSubscribers = await _subscribersService.FetchAllAsync();
            Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > {existingSubscribers.Count} subscribers found");

            if(_settings.EnableDetailedLogging && existingSubscribers.Count > 0) {
                Engine.Logger.WriteLine("");
                ConsoleTable.From<Subscriber>(existingSubscribers.Data).Write(Format.Default);
                Engine.Logger.WriteLine("");
            }

            List<Subscriber> subscribersToDelete = new List<Subscriber>();
            List<Subscriber> subscribersToUpdate = new List<Subscriber>();
            List<Subscriber> subscribersToRegister = new List<Subscriber>();

            // Generar objetos a remover
            if(existingSubscribers.Count > 0) {
                foreach(Subscriber subs in existingSubscribers.Data) {
                    // Builds and compiles a predicate from this server record's comparison fields,
                    // then takes the first local subscriber that matches it. The cost is one
                    // compile per server record.
                    Subscriber newSubs = subscribers.FirstOrDefault(Subscriber.GetComparisonExpression(subs, _settings.ComparisonFields).Compile());
                    if(newSubs == null) {
                        // Unmatched server records are removed only when removal is allowed and
                        // their subscription method sorts at or after SynchronizerAzureAD in the
                        // enum. Records with lower values are left untouched.
                        if(
                            _settings.AllowRemoval
                            &&
                            subs.SubscriptionMethod >= SubscriptionMethods.SynchronizerAzureAD
                        ) {
                            subscribersToDelete.Add(subs);
                        }

                        continue;
                    }

                    // Copying the server Id onto the local object makes the later update target
                    // the existing record.
                    newSubs.Id = subs.Id;

                    // Only the synchronization fields are compared, so differences in other fields
                    // never trigger an update.
                    if(!newSubs.Equals(subs, _settings.SynchronizationFields)) {
                        subscribersToUpdate.Add(newSubs);
                    }
                }
            }

            // Generar objetos a registrar y actualizar
            if(subscribers.Count > 0) {
                foreach(Subscriber subs in subscribers) {
                    // The null-conditional guards a fetch that returned no Data. A local
                    // subscriber matched in both passes can enter subscribersToUpdate twice.
                    Subscriber oldSubs = existingSubscribers.Data?.FirstOrDefault(Subscriber.GetComparisonExpression(subs, _settings.ComparisonFields).Compile());

                    if(oldSubs == null) {
                        subscribersToRegister.Add(subs);
                        continue;
                    }

                    // Repeats the Id copy for records reached only from the local side, for
                    // example when two local entries match the same server record.
                    subs.Id = oldSubs.Id;

                    if(!subs.Equals(oldSubs, _settings.SynchronizationFields)) {
                        subscribersToUpdate.Add(subs);
                    }

                }
            }

            // This total can count a subscriber twice, because the update list may hold duplicates
            // before Distinct.
            Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > Processing {subscribersToDelete.Count + subscribersToUpdate.Count + subscribersToRegister.Count} changes...");

            if(subscribersToDelete.Count > 0) {
                Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > Removing {subscribersToDelete.Count} subscribers {(_settings.Tester ? "-TESTING-" : "")}");
                if(_settings.EnableDetailedLogging) {
                    Engine.Logger.WriteLine("");
                    ConsoleTable.From<Subscriber>(subscribersToDelete).Write(Format.Default);
                    Engine.Logger.WriteLine("");
                }

                if(!_settings.Tester) {
                    // Deletions are sent before updates and registrations. Distinct collapses
                    // repeats according to Subscriber's equality.
                    await _subscribersService.DeleteManyAsync(subscribersToDelete.Distinct().ToList());
                }
            }

            if(subscribersToUpdate.Count > 0) {
                Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > Updating {subscribersToUpdate.Count} subscribers {(_settings.Tester ? "-TESTING-" : "")}");
                if(_settings.EnableDetailedLogging) {
                    Engine.Logger.WriteLine("");
                    ConsoleTable.From<Subscriber>(subscribersToUpdate).Write(Format.Default);
                    Engine.Logger.WriteLine("");
                }

                if(!_settings.Tester) {
                    // Updates are sent one at a time. An exception stops the remaining updates and
                    // also skips registration.
                    foreach(Subscriber subs in subscribersToUpdate.Distinct()) {
                        await _subscribersService.UpdateAsync(subs);
                    }
                }
            }

            if(subscribersToRegister.Count > 0) {
                Engine.Logger.WriteLine($"| INFO | Engine > SynchronizeSubscribersAsync > Registering {subscribersToRegister.Count} subscribers {(_settings.Tester ? "-TESTING-" : "")}");
                if(_settings.EnableDetailedLogging) {
                    Engine.Logger.WriteLine("");
                    ConsoleTable.From<Subscriber>(subscribersToRegister).Write(Format.Default);
                    Engine.Logger.WriteLine("");
                }

                if(!_settings.Tester) {
                    await _subscribersService.RegisterManyAsync(subscribersToRegister.Distinct().ToList(), _settings.SubscriptionMethod);
                }
            }
        }

        /// <summary>
        /// Only clears the reader list; the readers and services are not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(disposing) {
                _activeReaders.Clear();
            }
        }

        public void Dispose() {
            Dispose(true);
            // Suppresses finalization even though no finalizer is declared here.
            GC.SuppressFinalize(this);
        }
    }
}
