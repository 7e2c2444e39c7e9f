/*
 * Test helpers for the synchronizer. Settings loads the Runner's application-settings.json and
 * sets the subscription method. ResetAsync signs in with those settings, deletes every subscriber
 * the platform returns, registers each given list in order, and returns the signed-in service for
 * later calls. BySystemIdAsync reads the current subscribers keyed by SystemId. CapturingLogger
 * keeps logged text in a StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Daldavex.Messaging.Synchronizer.Core.Utilities;
using Xunit;

// The tests share the stand-ins' state and Engine's static logger.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Daldavex.Messaging.Synchronizer.Tests
{
    /// <summary>
    /// The Runner's shipped settings files, and the platform stand-in's state read and set through
    /// SubscribersService.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Four ".." steps climb from the test build output folder to the solution folder, so the
        /// path holds only for that folder layout.
        /// </summary>
        public static string Configuration(string file) =>
            Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../Daldavex.Messaging.Synchronizer.Runner/Configuration", file));

        public static SynchronizerSettings Settings(short subscriptionMethod)
        {
            var settings = SynchronizerSettings.BuildFromFile(Configuration("application-settings.json"));
            settings.SubscriptionMethod = subscriptionMethod;
            return settings;
        }

        /// <summary>
        /// Signs in and leaves the platform holding only the given subscribers, each list registered
        /// with its subscription method.
        /// </summary>
        public static async Task<SubscribersService> ResetAsync(params (short, List<Subscriber>)[] registrations)
        {
            // Method 0 only fills the settings; just Host and the credentials are used here, and
            // each registration passes its own method.
            var settings = Settings(0);
            var service = new SubscribersService(settings.Host)
            {
                Token = (await new AccountService(settings.Host).AuthenticateAsync(settings.Username, settings.Password)).Token
            };
            var existing = (await service.FetchAllAsync()).Data;
            // When nothing is fetched the delete is skipped, so DeleteManyAsync is never called
            // with an empty list.
            if (existing.Count > 0) await service.DeleteManyAsync(existing);
            foreach (var (subscriptionMethod, subscribers) in registrations)
            {
                await service.RegisterManyAsync(subscribers, subscriptionMethod);
            }
            return service;
        }

        /// <summary>
        /// ToDictionary throws if two fetched subscribers share a SystemId or one has a null
        /// SystemId.
        /// </summary>
        public static async Task<Dictionary<string, Subscriber>> BySystemIdAsync(SubscribersService service) =>
            (await service.FetchAllAsync()).Data.ToDictionary(s => s.SystemId);
    }

    public class CapturingLogger : ISynchronizerLogger
    {
        public readonly StringBuilder Text = new StringBuilder();

        public void Write(string log) => Text.Append(log);

        public void WriteLine(string log) => Text.AppendLine(log);
    }
}
