using System;

namespace Daldavex.Messaging.Synchronizer.Core.Utilities
{
    /// <summary>
    /// Marks a property that ConsoleTable leaves out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }
}
