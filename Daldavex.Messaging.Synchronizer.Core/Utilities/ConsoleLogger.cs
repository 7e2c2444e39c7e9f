using System;

namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    /// <summary>
    /// Default logger: writes to the console.
    /// </summary>
    public class ConsoleLogger : ISynchronizerLogger
    {
        public void Write(string log)
        {
            Console.Write(log);
        }

        public void WriteLine(string log)
        {
            Console.WriteLine(log);
        }
    }
}
