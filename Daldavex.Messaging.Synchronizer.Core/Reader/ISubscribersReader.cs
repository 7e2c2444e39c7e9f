/*
 * Source that asynchronously produces a list of subscribers.
 */
using Daldavex.Messaging.Synchronizer.Core.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daldavex.Messaging.Synchronizer.Core.Reader
{
    public interface ISubscribersReader
    {
        Task<List<Subscriber>> QuerySubscribersAsync();
    }
}
