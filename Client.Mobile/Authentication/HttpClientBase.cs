/*
 * Implements the verb methods of IApiClient over one HttpClient and leaves message building and
 * body parsing to subclasses. Every call flows through SendAndCheckResultAsync: it joins the path
 * to the base URI, asks the subclass for a message with or without a body, sets the verb, and
 * sends it. Any non-success reply is turned into an exception carrying the server's error text.
 * Calls returning T then parse and dispose the response, calls without a result dispose it unread,
 * and the raw GetAsync hands it to the caller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Client.Mobile.Authentication
{
    /// <summary>
    /// Web api client.
    /// </summary>
    public abstract class HttpClientBase : IApiClient
    {
        /// <summary>
        /// The interface for the underlying HttpClient implementation
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// The base uri as an absolute URI.
        /// </summary>
        private readonly string _baseUri;

        /// <summary>
        /// Whatever handler the factory returns is wrapped here, not created, so the factory
        /// decides whether clients share a handler.
        /// </summary>
        protected HttpClientBase(IMessageHandlerFactory factory)
        {
            _httpClient = new HttpClient(factory.GetMessageHandler());
            _baseUri = factory.BaseUri;
            _baseUri = string.IsNullOrEmpty(_baseUri) ? "" : _baseUri.TrimEnd('/') + "/";
        }

        /// <summary>
        /// Request raw http content (as string) from web endpoint via http GET method.
        /// Will throw if service returns errors.
        /// </summary>
        /// <param name="path">request uri path</param>
        /// <param name="cancellationToken">cancellation token to allow cancel the request</param>
        public async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken)
        {
            return await SendCheckResultAndParseAsync<T>(HttpMethod.Get, path, cancellationToken);
        }

        /// <summary>
        /// Returns the checked response undisposed; the caller owns it and must dispose it.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(string path, CancellationToken cancellationToken)
        {
            return await SendAndCheckResultAsync(HttpMethod.Get, path, cancellationToken);
        }

        public async Task<T> GetAsync<T>(string path, object data, CancellationToken cancellationToken)
        {
            return await SendCheckResultAndParseAsync<T>(HttpMethod.Get, path, data, cancellationToken);
        }

        /// <summary>
        /// No result is wanted, so the response is disposed at once without being read.
        /// </summary>
        public async Task PostAsync(string path, object data, CancellationToken cancellationToken)
        {
            (await SendAndCheckResultAsync(HttpMethod.Post, path, data, cancellationToken)).Dispose();
        }

        public async Task<T> PostAsync<T>(string path, object data, CancellationToken cancellationToken)
        {
            return await SendCheckResultAndParseAsync<T>(HttpMethod.Post, path, data, cancellationToken);
        }

        public async Task DeleteAsync(string path, CancellationToken cancellationToken)
        {
            (await SendAndCheckResultAsync(HttpMethod.Delete, path, cancellationToken)).Dispose();
        }

        public async Task<T> DeleteAsync<T>(string path, CancellationToken cancellationToken)
        {
            return await SendCheckResultAndParseAsync<T>(HttpMethod.Delete, path, cancellationToken);
        }

        public async Task PutAsync(string path, object data, CancellationToken cancellationToken)
        {
            (await SendAndCheckResultAsync(HttpMethod.Put, path, data, cancellationToken)).Dispose();
        }

        public async Task<T> PutAsync<T>(string path, object data, CancellationToken cancellationToken)
        {
             return await SendCheckResultAndParseAsync<T>(HttpMethod.Put, path, data, cancellationToken);
        }

        /// <summary>
        /// Passing null data routes the request to the body-less CreateRequestMessage overload.
        /// </summary>
        private async Task<T> SendCheckResultAndParseAsync<T>(HttpMethod method, string path,
            CancellationToken cancellationToken)
        {
            return await SendCheckResultAndParseAsync<T>(method, path, null, cancellationToken);
        } 
        
        private async Task<T> SendCheckResultAndParseAsync<T>(HttpMethod method, string path, object data,
            CancellationToken cancellationToken)
        {
            // The parsers read the whole body, so the response is disposed once parsed.
            using (var response = await SendAndCheckResultAsync(method, path, data, cancellationToken))
            {
                return await ParseResponseMessage<T>(response, cancellationToken);
            }
        }
        
        private async Task<HttpResponseMessage> SendAndCheckResultAsync(HttpMethod method, string path, 
            CancellationToken cancellationToken)
        {
            return await SendAndCheckResultAsync(method, path, null, cancellationToken);
        }  

        private async Task<HttpResponseMessage> SendAndCheckResultAsync(HttpMethod method, string path, object data,
            CancellationToken cancellationToken)
        {
            var requestUri = new Uri(_baseUri + path.TrimStart('/'));

            // The choice rests only on null, so PostAsync with null data sends no body at all.
            var request = data == null
                ? await CreateRequestMessage(requestUri, cancellationToken)
                : await CreateRequestMessage(requestUri, data, cancellationToken);

            // Set after creation because the subclasses build every message with a fixed verb.
            request.Method = method;

            var response = await _httpClient.SendAsync(
                request, cancellationToken);

            // On failure this throws after the response has been disposed, so callers only ever
            // receive successful responses.
            await CheckResultAsync(response, requestUri);
            return response;
        }

        /// <summary>
        /// Returns a completed task for a success status and a faulted one otherwise; callers await
        /// it to throw.
        /// </summary>
        private Task CheckResultAsync(HttpResponseMessage response, Uri requestUri)
        {
            if (response.IsSuccessStatusCode)
            {
                return Task.CompletedTask;
            }

            string reasonPhrase = null;
            
            if (response.Content != null)
            {
                // The body is read synchronously and reduced to the server's message, e.g.
                // {"message":"Job not found"} gives "Job not found".
                reasonPhrase = response.Content.ReadAsStringAsync().Result;
                reasonPhrase = GetHttpError(reasonPhrase);
            }

            // An empty or whitespace body falls back to the HTTP reason phrase.
            reasonPhrase = string.IsNullOrWhiteSpace(reasonPhrase) ? response.ReasonPhrase : reasonPhrase;
            // The failed response is not handed on, so it is released here.
            response.Dispose();
            
            // Only 401 gets its own type, HttpUnauthorizedException; every other status becomes a
            // plain HttpClientException carrying that code.
            return Task.FromException(response.StatusCode == System.Net.HttpStatusCode.Unauthorized
                ? new HttpUnauthorizedException(requestUri, reasonPhrase)
                : new HttpClientException(response.StatusCode, requestUri, reasonPhrase));
        }

        /// <summary>
        /// Looks up message, then Message, then ExceptionMessage; if none is present, or the body
        /// is not JSON, the raw body is returned.
        /// </summary>
        private string GetHttpError(string content)
        {
            var jObject = GetJObject(content);
            if (jObject == null)
            {
                return content;
            }

            return jObject["message"]?.ToString() 
                   ?? jObject["Message"]?.ToString()
                   ?? jObject["ExceptionMessage"]?.ToString() 
                   ?? content;
        }

        /// <summary>
        /// Returns null for blank input or when deserialization throws; the error is written to the
        /// console instead of propagating.
        /// </summary>
        private  JObject GetJObject(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<JObject>(content);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return null;
        }
        
        /// <summary>
        /// Subclass hooks that build a message for the URI, the second with a body; whatever verb
        /// they set is overwritten.
        /// </summary>
        protected abstract Task<HttpRequestMessage> CreateRequestMessage(Uri requestUri, CancellationToken cancellationToken);
        protected abstract Task<HttpRequestMessage> CreateRequestMessage(Uri requestUri, object data, CancellationToken cancellationToken);

        /// <summary>
        /// Receives the checked response, which is disposed after this returns, so the body must be
        /// fully read here.
        /// </summary>
        protected abstract Task<T> ParseResponseMessage<T>(HttpResponseMessage response, CancellationToken cancellationToken);


        /// <summary>
        /// Shows the normalized base URI, trailing slash included.
        /// </summary>
        public override string ToString()
        {
            return _baseUri;
        }
    }
}
