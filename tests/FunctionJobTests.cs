/*
 * Runs the example Azure Function host with settings supplied only through environment variables,
 * then checks that the LDAP reader's three users reach the platform.
 */
using System;
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.AzureFunction;
using Daldavex.Messaging.Synchronizer.Core;
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Utilities;
using Xunit;

namespace Daldavex.Messaging.Synchronizer.Tests
{
    public class FunctionJobTests
    {
        [Fact]
        public async Task FunctionSynchronizesWithSettingsFromTheEnvironment()
        {
            var service = await Platform.ResetAsync();
            var variables = new[]
            {
                ("synchronizer_host", "http://127.0.0.1:58080"), ("synchronizer_username", "admin"), ("synchronizer_password", "secret"),
                ("synchronizer_subscriptionMethod", "LDAP"), ("reader_host", "127.0.0.1"), ("reader_port", "53389"),
                ("reader_Path", "ou=People,dc=daldavex,dc=test"), ("reader_username", "cn=admin,dc=daldavex,dc=test"),
                ("reader_password", "secret"), ("reader_domain", "daldavex.test")
            };
            foreach (var (name, value) in variables) Environment.SetEnvironmentVariable(name, value);
            try
            {
                await AzureFunction.Example.Program.Main(new string[0]);
            }
            finally
            {
                // Setting a variable to null removes it, so the finally block leaves no
                // synchronizer_ or reader_ settings behind even if Main throws.
                foreach (var (name, _) in variables) Environment.SetEnvironmentVariable(name, null);
            }

            Assert.IsType<FunctionLogger>(Engine.Logger);
            // Engine.Logger is static and the function left a FunctionLogger in it; the console
            // logger is put back so that later code in the same process does not keep writing
            // through it.
            Engine.Logger = new ConsoleLogger();
            var subscribers = await Platform.BySystemIdAsync(service);
            Assert.Equal(3, subscribers.Count);
            Assert.All(subscribers.Values, s => Assert.Equal(SubscriptionMethods.SynchronizerLDAP, s.SubscriptionMethod));
        }
    }
}
