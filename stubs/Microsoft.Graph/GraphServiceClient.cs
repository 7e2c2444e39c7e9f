// Stand-in for the Microsoft Graph client's request builders (no served version holds them): only
// the members that AzureADGraphReader calls, doing real HTTP against Microsoft Graph's v1.0 address.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> _authenticateRequestAsync;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticateRequestAsync)
        {
            _authenticateRequestAsync = authenticateRequestAsync;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request) => _authenticateRequestAsync(request);
    }

    public class GraphServiceClient
    {
        private const string BaseUrl = "https://graph.microsoft.com/v1.0";
        private static readonly HttpClient HttpClient = new HttpClient();
        private readonly IAuthenticationProvider _authenticationProvider;

        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            _authenticationProvider = authenticationProvider;
        }

        /// <summary>
        /// Request takes no query options and offers no Select, Filter or Top, unlike the SDK's
        /// request builders.
        /// </summary>
        public CollectionRequestBuilder<User> Users => new CollectionRequestBuilder<User>(this, $"{BaseUrl}/users");

        public GroupsRequestBuilder Groups => new GroupsRequestBuilder(this, $"{BaseUrl}/groups");

        /// <summary>
        /// Passes the request through the provider, sends it, and throws on a status that is not
        /// success.
        /// </summary>
        internal async Task<JsonDocument> GetAsync(string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            await _authenticationProvider.AuthenticateRequestAsync(request);
            using var response = await HttpClient.SendAsync(request);
            // A failed status throws HttpRequestException here, whereas the Microsoft Graph SDK
            // throws its ServiceException.
            response.EnsureSuccessStatusCode();
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        }
    }

    public class GroupsRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal GroupsRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public GroupRequestBuilder this[string id] => new GroupRequestBuilder(_client, $"{_url}/{Uri.EscapeDataString(id)}");
    }

    public class GroupRequestBuilder
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal GroupRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public CollectionRequestBuilder<DirectoryObject> Members => new CollectionRequestBuilder<DirectoryObject>(_client, $"{_url}/members");
    }

    public class CollectionRequestBuilder<T> where T : DirectoryObject
    {
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal CollectionRequestBuilder(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        public CollectionRequest<T> Request() => new CollectionRequest<T>(_client, _url);
    }

    public class CollectionRequest<T> where T : DirectoryObject
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private readonly GraphServiceClient _client;
        private readonly string _url;

        internal CollectionRequest(GraphServiceClient client, string url)
        {
            _client = client;
            _url = url;
        }

        /// <summary>
        /// An item marked "#microsoft.graph.user", or any item of a users collection, becomes a
        /// User; any other a DirectoryObject.
        /// </summary>
        public async Task<CollectionPage<T>> GetAsync()
        {
            using var document = await _client.GetAsync(_url);
            var page = new CollectionPage<T>();

            foreach (var item in document.RootElement.GetProperty("value").EnumerateArray())
            {
                var isUser = typeof(T) == typeof(User)
                    || (item.TryGetProperty("@odata.type", out var type) && type.GetString() == "#microsoft.graph.user");
                // Only User and DirectoryObject are produced, so a "#microsoft.graph.group" member
                // stays a DirectoryObject holding just Id, whereas the SDK would give a Group.
                page.Add((T)item.Deserialize(isUser ? typeof(User) : typeof(DirectoryObject), Options));
            }

            if (document.RootElement.TryGetProperty("@odata.nextLink", out var nextLink))
            {
                page.NextPageRequest = new CollectionRequest<T>(_client, nextLink.GetString());
            }

            return page;
        }
    }

    public class CollectionPage<T> : List<T> where T : DirectoryObject
    {
        public CollectionRequest<T> NextPageRequest { get; internal set; }
    }

    public class DirectoryObject
    {
        public string Id { get; set; }
    }

    public class User : DirectoryObject
    {
        public string GivenName { get; set; }

        public string Surname { get; set; }

        public string Mail { get; set; }

        public string JobTitle { get; set; }

        public string MobilePhone { get; set; }

        public IEnumerable<string> BusinessPhones { get; set; }
    }
}
