// Stand-in for the Tiny.RestClient package, which NuGet does not serve here.
// Only the members RestAPI calls; every request goes through the HttpClient it is given,
// and the response comes back whatever its status code.
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Tiny.RestClient
{
    public class RestClientSettings
    {
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);
    }

    public class TinyRestClient
    {
        private readonly HttpClient httpClient;
        private readonly string serverAddress;

        public RestClientSettings Settings { get; } = new RestClientSettings();

        public TinyRestClient(HttpClient httpClient, string serverAddress)
        {
            this.httpClient = httpClient;
            this.serverAddress = serverAddress;
        }

        public Request NewRequest(HttpMethod method, string route)
        {
            return new Request(this, new HttpRequestMessage(method, serverAddress + "/" + route));
        }

        internal async Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, CancellationToken cancellationToken)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                cts.CancelAfter(Settings.DefaultTimeout);
                return await httpClient.SendAsync(message, cts.Token);
            }
        }
    }

    public class Request
    {
        private readonly TinyRestClient client;
        private readonly HttpRequestMessage message;

        internal Request(TinyRestClient client, HttpRequestMessage message)
        {
            this.client = client;
            this.message = message;
        }

        public Request WithOAuthBearer(string token)
        {
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return this;
        }

        public Request AddHeader(string name, string value)
        {
            message.Headers.TryAddWithoutValidation(name, value);
            return this;
        }

        public Request AddStringContent(string content, string contentType)
        {
            message.Content = new StringContent(content, Encoding.UTF8, contentType);
            return this;
        }

        public Request AddContent<T>(T content)
        {
            return AddStringContent(JsonConvert.SerializeObject(content), "application/json");
        }

        public Task<HttpResponseMessage> ExecuteAsHttpResponseMessageAsync(CancellationToken cancellationToken)
        {
            return client.SendAsync(message, cancellationToken);
        }
    }
}
