/*
 * Left or right alignment; Left is zero and so the default.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    public enum Alignment
    {
        Left,
        Right
    }
}
