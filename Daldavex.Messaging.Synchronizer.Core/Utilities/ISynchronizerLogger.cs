/*
 * Logging sink with one method for partial text and one for whole lines.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    public interface ISynchronizerLogger
    {
        void Write(string log);

        void WriteLine(string log);
    }
}
