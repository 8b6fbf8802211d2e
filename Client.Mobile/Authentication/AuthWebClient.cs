/*
 * Sends authorized API calls: HttpClientBase drives each request and calls back here to build the
 * message and to parse the reply. Each outgoing message gets an Authorization header from the
 * token accessor, fetched anew for every request. It also gets a JSON body unless the data is
 * already HttpContent. Replies come back as the raw string when a string is asked for, otherwise
 * deserialized from JSON.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Authentication;
using Newtonsoft.Json;

namespace Client.Mobile.Authentication
{
    /// <summary>
    /// Authorized web api client 
    /// defining endpoint service url and authorization header generation
    /// </summary>
    public class AuthWebClient : HttpClientBase, IApiClient
    {
        /// <summary>
        /// Supplies both the token and the scheme for every header; it is asked once per request,
        /// so any caching happens on its side.
        /// </summary>
        private readonly ITokenAccessor _tokenAccessor;

        public AuthWebClient(
            ITokenAccessor tokenAccessor,
            IMessageHandlerFactory factory) : base(factory)
        {
            _tokenAccessor = tokenAccessor;
        }

        /// <summary>
        /// Used when there is no body; the Post verb set here is replaced by the caller with the
        /// real verb before sending.
        /// </summary>
        protected override async Task<HttpRequestMessage> CreateRequestMessage(
            Uri requestUri,
            CancellationToken cancellationToken)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, requestUri);
            await AddHeadersAsync(message.Headers, cancellationToken);
            return message;
        }

        private async Task AddHeadersAsync(HttpRequestHeaders headers,
            CancellationToken cancellationToken)
        {
            headers.Authorization = await CreateAuthorizationHeaderAsync(cancellationToken);
        }


        /// <summary>
        /// A null, empty or whitespace token throws before anything is sent, so a failed sign-in
        /// surfaces as a 500 HttpClientException with "Access token missing" rather than as an
        /// unauthenticated call.
        /// </summary>
        private async Task<AuthenticationHeaderValue> CreateAuthorizationHeaderAsync(
            CancellationToken cancellationToken)
        {
            var accessToken = await _tokenAccessor.AcquireTokenAsync(cancellationToken);

            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new HttpClientException(HttpStatusCode.InternalServerError, "Access token missing");
            }

            return new AuthenticationHeaderValue(_tokenAccessor.AuthenticationScheme, accessToken);
        }
        protected override async Task<HttpRequestMessage> CreateRequestMessage(Uri requestUri,
            object data, 
            CancellationToken cancellationToken)
        {
            // HttpContent is sent as is; anything else, e.g. new { Id = 5 }, becomes the UTF-8
            // JSON body {"Id":5}.
            var content = data as HttpContent ??
                               new StringContent(JsonConvert.SerializeObject(data),
                                   Encoding.UTF8, "application/json");

            var message = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = content
            };
            await AddHeadersAsync(message.Headers, cancellationToken);
            return message;
        }


        protected override async Task<T> ParseResponseMessage<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response.Content == null)
            {
                // Missing content yields a faulted task, so the awaiting caller sees a 500
                // HttpClientException.
                return await Task.FromException<T>
                (new HttpClientException(HttpStatusCode.InternalServerError, "Http Response Content is empty"));
            }

            var content = await response.Content.ReadAsStringAsync();

            try
            {
                // Strings skip JSON so plain-text bodies come back unchanged; the cast through
                // object is needed to return a string as the generic T.
                if (typeof(T) == typeof(string))
                {
                    return (T) (object) content;
                }

                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception e)
            {
                // Any parse failure is rethrown with the JSON error kept as the inner exception.
                return await Task.FromException<T>
                    (
                    new Exception("Http Response Content could not be deserialized", e)
                    );
            }
        }
    }
}
