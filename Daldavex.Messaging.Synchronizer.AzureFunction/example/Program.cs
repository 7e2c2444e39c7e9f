using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Azure.WebJobs;
using Microsoft.Azure.WebJobs.Extensions.Timers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Daldavex.Messaging.Synchronizer.AzureFunction.Example
{
    /// <summary>
    /// Does the Azure Functions host's part and no more: starts the WebJobs host with timers and a
    /// console logger, calls SynchronizerFunction once, and stops. Settings come from the
    /// synchronizer_* and reader_* environment variables.
    /// </summary>
    public class Program
    {
        public static async Task Main(string[] args)
        {
            // The host only indexes assemblies that are already loaded when it starts.
            var function = typeof(SynchronizerFunction);

            var host = new HostBuilder()
                .ConfigureWebJobs(b => b.AddTimers())
                .ConfigureLogging(l => l.AddConsole())
                .Build();

            await host.StartAsync();
            await host.Services.GetRequiredService<IJobHost>().CallAsync(function.Name, new Dictionary<string, object>
            {
                ["timerInfo"] = new TimerInfo(new DailySchedule("05:00:00"), new ScheduleStatus())
            });
            await host.StopAsync();
            host.Dispose();
        }
    }
}
