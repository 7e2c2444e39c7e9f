/*
 * Subscriber REST operations; Token must be set before any call, since every request sends it as a
 * bearer header.
 */
using Daldavex.Messaging.Synchronizer.Core.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daldavex.Messaging.Synchronizer.Core.Services
{
    public interface ISubscribersService : IBaseService
    {
        string Token { get; set; }

        Task<ResponseModel<List<Subscriber>>> FetchAllAsync();

        Task UpdateAsync(Subscriber subscriber);

        Task DeleteManyAsync(List<Subscriber> subscribers);

        Task RegisterManyAsync(List<Subscriber> subscribers, short subscriptionMethod);
    }
}
