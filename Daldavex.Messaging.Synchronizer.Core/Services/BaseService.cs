using RestSharp;
using System;

namespace Daldavex.Messaging.Synchronizer.Core.Services
{
    /// <summary>
    /// Holds one RestClient per service; the Host setter changes the base address of that client.
    /// </summary>
    public class BaseService : IBaseService
    {
        protected readonly RestClient RestClient;

        public BaseService(string host)
        {
            this.RestClient = new RestClient(host);
        }

        public string Host { set => this.RestClient.BaseUrl = new Uri(value); }
    }
}
