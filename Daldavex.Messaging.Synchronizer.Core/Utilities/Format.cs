/*
 * Four output styles; Default is zero and so the default.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    public enum Format
    {
        Default,
        MarkDown,
        Alternative,
        Minimal
    }
}
