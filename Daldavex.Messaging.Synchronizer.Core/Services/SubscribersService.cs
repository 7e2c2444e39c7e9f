/*
 * Client for the subscriber endpoints, built on the RestClient inherited from BaseService. Every
 * call adds "Bearer " plus Token, so Token must be assigned first. A null Token sends the word
 * Bearer with nothing after it. The three write calls throw an Exception with the response body as
 * its message and any transport error as its inner exception, whenever RestSharp reports the
 * response as unsuccessful. FetchAllAsync does no such check and returns Data, which may be null.
 */
using Daldavex.Messaging.Synchronizer.Core.Models;
using Daldavex.Messaging.Synchronizer.Core.Utilities;

using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Daldavex.Messaging.Synchronizer.Core.Services
{
    public class SubscribersService : BaseService, ISubscribersService
    {
        public SubscribersService(string host) : base(host) { }

        public string Token { get; set; }

        public async Task<ResponseModel<List<Subscriber>>> FetchAllAsync()
        {
            var request = new RestRequest("api/subscribers", Method.GET);

            request.AddHeader("Authorization", $"Bearer {this.Token}");

            // The query always sends count=-1.
            request.AddQueryParameter("count", "-1");

            var response = await this.RestClient.ExecuteAsync<ResponseModel<List<Subscriber>>>(request);

            return response.Data;
        }

        public async Task UpdateAsync(Subscriber subscriber)
        {
            var request = new RestRequest("api/subscribers/{subscriberId}", Method.PUT);

            // The route uses the subscriber's Id, so pass a record that still holds its Id, not a
            // Normalize copy whose Id is 0.
            request.AddUrlSegment("subscriberId", subscriber.Id);

            request.AddHeader("Authorization", $"Bearer {this.Token}");

            // The whole record, including Id, goes in the body.
            request.AddJsonBody(subscriber);

            var response = await this.RestClient.ExecuteAsync(request);

            if (!response.IsSuccessful)
            {
                throw new Exception(response.Content, response.ErrorException);
            }
        }

        public async Task DeleteManyAsync(List<Subscriber> subscribers)
        {
            var request = new RestRequest("api/subscribers/deleteMany", Method.POST);

            request.AddHeader("Authorization", $"Bearer {this.Token}");

            // Only the Ids are sent: two subscribers with Ids 4 and 7 produce the body [4,7].
            request.AddJsonBody(subscribers.Select(subscriber => subscriber.Id).ToList());

            var response = await this.RestClient.ExecuteAsync(request);

            if (!response.IsSuccessful)
            {
                throw new Exception(response.Content, response.ErrorException);
            }
        }

        public async Task RegisterManyAsync(List<Subscriber> subscribers, short subscriptionMethod)
        {
            var request = new RestRequest("api/subscribers", Method.POST);

            request.AddHeader("Authorization", $"Bearer {this.Token}");

            // SendEmail and SendSms are not set, so they serialize as false.
            request.AddJsonBody(new AddSubscribersRequest
            {
                SubscriptionMethod = subscriptionMethod,
                Subscribers = subscribers
            });

            var response = await this.RestClient.ExecuteAsync(request);

            if (!response.IsSuccessful)
            {
                throw new Exception(response.Content, response.ErrorException);
            }
        }
    }
}
