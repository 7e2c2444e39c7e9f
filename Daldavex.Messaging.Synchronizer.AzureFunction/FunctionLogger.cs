/*
 * Adapts the host's ILogger to ISynchronizerLogger so synchronizer output lands in the function
 * log, every entry at Information level.
 */
using Daldavex.Messaging.Synchronizer.Core.Utilities;
using Microsoft.Extensions.Logging;

namespace Daldavex.Messaging.Synchronizer.AzureFunction
{
    public class FunctionLogger: ISynchronizerLogger
    {
        private readonly ILogger _logger;

        public FunctionLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Write(string log)
        {
            _logger.LogInformation(log);
        }

        /// <summary>
        /// Behaves exactly like Write; no line break is added.
        /// </summary>
        public void WriteLine(string log)
        {
            _logger.LogInformation(log);
        }
    }
}
