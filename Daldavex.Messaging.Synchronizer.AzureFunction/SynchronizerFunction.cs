/*
 * Runs one subscriber synchronization per timer firing: loads settings from environment variables,
 * routes engine logging to the function log, builds the engine against the configured host,
 * registers the reader chosen by subscription method, and returns the sync task.
 */
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Daldavex.Messaging.Synchronizer.Readers.Azure;
using Daldavex.Messaging.Synchronizer.Readers.LDAP;
using Microsoft.Azure.WebJobs;
using Microsoft.Extensions.Logging;

namespace Daldavex.Messaging.Synchronizer.AzureFunction
{
    public static class SynchronizerFunction
    {
        /// <summary>
        /// The six-field schedule (second, minute, hour, day, month, weekday) fires daily at
        /// 05:00:00.
        /// </summary>
        [FunctionName("SynchronizerFunction")]
        public static Task Run(
            // ReSharper disable once UnusedParameter.Global
            [TimerTrigger("0 0 5 * * *")]TimerInfo timerInfo, 
            ILogger log)
        {
            var settings = SynchronizerSettings.BuildFromEnvironmentVariables();
            
            // Engine.Logger is static, so every run replaces it process-wide.
            Engine.Logger = new FunctionLogger(log);

            var engine = new Engine(new AccountService(settings.Host), new SubscribersService(settings.Host));

            if (settings.SubscriptionMethod == SynchronizerSettings.SubscriptionMethodOptions.AzureAd)
            {
                engine.RegisterReader(new AzureADGraphReader());     
            } 
            else if (settings.SubscriptionMethod == SynchronizerSettings.SubscriptionMethodOptions.Ldap)
            {
                // Only AzureAd and Ldap register a reader; any other value runs synchronization with
                // no reader registered.
                engine.RegisterReader(new LDAPReader());               
            }

            // Returned unawaited; the runtime awaits it, so failures surface there.
            return engine.SynchronizeSubscribersAsync();
        }
    }
}
