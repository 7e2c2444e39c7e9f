/*
 * Console entry point that picks two JSON settings files from command-line flags or defaults,
 * checks that both exist, then builds account and subscriber services from the application
 * settings' host and passes them to an engine. The subscription method setting decides whether an
 * Azure AD graph reader or an LDAP reader, each built from the reader settings file, is registered
 * before synchronization runs. Missing files throw before the try block and escape Main, while
 * failures during setup or sync are printed.
 */
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Reader;
using Daldavex.Messaging.Synchronizer.Core.Services;
using Daldavex.Messaging.Synchronizer.Readers.Azure;
using Daldavex.Messaging.Synchronizer.Readers.LDAP;
using System;

namespace Daldavex.Messaging.Synchronizer.Runner
{
    public class Program
    {
        private static async System.Threading.Tasks.Task Main(string[] args)
        {
            Console.WriteLine("---------------------------------------------------------------------");
            Console.WriteLine($" Daldavex Messaging Synchronizer - Develop by Renlador - Version: {typeof(Program).Assembly.GetName().Version}");
            Console.WriteLine("---------------------------------------------------------------------");
            string readersSettingsFile = "Configuration/ldap-reader-settings.json";
            string applicationSettingsFile = "Configuration/application-settings.json";
            // The path is the argument right after the flag, so "-readerSettingsFile custom.json"
            // selects custom.json.
            if (Array.IndexOf(args, "-readerSettingsFile") >= 0)
            {
                readersSettingsFile = args[Array.IndexOf(args, "-readerSettingsFile") + 1];
            }
            // Runs after the override so that the path actually in use is the one checked.
            if (!System.IO.File.Exists(readersSettingsFile))
            {
                throw new ArgumentException($"settings file '{readersSettingsFile}' not found");
            }
            if (Array.IndexOf(args, "-applicationSettingsFile") >= 0)
            {
                applicationSettingsFile = args[Array.IndexOf(args, "-applicationSettingsFile") + 1];
            }
            if (!System.IO.File.Exists(applicationSettingsFile))
            {
                throw new ArgumentException($"settings file '{applicationSettingsFile}' not found");
            }

            try
            {
                var applicationSettings = SynchronizerSettings.BuildFromFile(applicationSettingsFile);
                var accountClient = new AccountService(applicationSettings.Host);
                var subscribersService = new SubscribersService(applicationSettings.Host);
                var engine = new Engine(accountClient, subscribersService, applicationSettings);

                // If the method matches neither option, no reader is registered before the sync
                // call.
                if (applicationSettings.SubscriptionMethod == SynchronizerSettings.SubscriptionMethodOptions.AzureAd)
                {
                    engine.RegisterReader(new AzureADGraphReader(readersSettingsFile));
                }
                else if (applicationSettings.SubscriptionMethod == SynchronizerSettings.SubscriptionMethodOptions.Ldap)
                {
                    engine.RegisterReader(new LDAPReader(readersSettingsFile));
                }

                // Awaited inside the try so errors thrown by the asynchronous sync also reach the
                // catch below.
                await engine.SynchronizeSubscribersAsync();
            }
            catch (Exception ex)
            {
                // The error is only printed, so Main then returns normally.
                Console.WriteLine($"| ERROR | Main > {ex.Message}");
                Console.WriteLine(ex.StackTrace);
            }

        }
    }
}
