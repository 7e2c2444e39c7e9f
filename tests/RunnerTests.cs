/*
 * Runs the runner's entry point with command-line flags and checks what it does with a settings
 * file that is missing and with credentials that are wrong.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Daldavex.Messaging.Synchronizer.Runner;
using Xunit;

namespace Daldavex.Messaging.Synchronizer.Tests
{
    public class RunnerTests
    {
        /// <summary>
        /// Main is non-public and static, so it is reached through reflection; its result is cast
        /// to Task so the test can await it.
        /// </summary>
        private static Task RunAsync(params string[] args) =>
            (Task)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

        [Fact]
        public async Task SettingsFilesAreTakenFromTheFlags()
        {
            // A reader settings path that doesn't exist fails with ArgumentException.
            var missing = await Assert.ThrowsAsync<ArgumentException>(() => RunAsync("-readerSettingsFile", "missing.json"));
            Assert.Equal("settings file 'missing.json' not found", missing.Message);

            var applicationSettings = Path.GetTempFileName();
            // A temporary copy of the application settings with "secret" replaced by "wrong", so
            // authentication fails.
            File.WriteAllText(applicationSettings, File.ReadAllText(Platform.Configuration("application-settings.json")).Replace("\"secret\"", "\"wrong\""));
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured; the finally block restores the console and deletes the
            // temporary file even if Main throws.
            Console.SetOut(output);
            try
            {
                await RunAsync("-applicationSettingsFile", applicationSettings, "-readerSettingsFile", Platform.Configuration("ldap-reader-settings.json"));
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(applicationSettings);
            }

            // The reader still ran and found 3 subscribers before the failure.
            Assert.Contains("LDAPReader > QuerySubscribersAsync > 3 subscribers found", output.ToString());
            // Main logs the UnauthorizedException as an ERROR line rather than throwing it, since
            // the await above completed.
            Assert.Contains("| ERROR | Main > Exception of type 'Daldavex.Messaging.Synchronizer.Core.Exceptions.UnauthorizedException' was thrown.", output.ToString());
        }
    }
}
