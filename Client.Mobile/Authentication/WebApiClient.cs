/*
 * Supplies the request and response hooks that HttpClientBase calls. Every request gets an
 * Authorization header built from the token and scheme given at construction. Bodies become UTF-8
 * JSON unless they are already HttpContent, and successful responses are read as a raw string or
 * deserialized JSON. Requests are created as POST, and the base class sets the real verb
 * afterwards.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Client.Mobile.Authentication
{
    /// <summary>
    /// Web api client using a given access token,
    /// defining endpoint service url and authorization header generation
    /// </summary>
    public class WebApiClient : HttpClientBase
    {
        /// <summary>
        /// Fixed for the life of the client and reused on each request, so a different token needs
        /// a new WebApiClient.
        /// </summary>
        private readonly string _accessToken;
        private readonly string _authenticationScheme;

        /// <summary>
        /// The factory goes to the base constructor, which takes the handler and the normalised
        /// base Uri from it.
        /// </summary>
        public WebApiClient(
            string accessToken,
            string authenticationScheme,
            IMessageHandlerFactory factory) : base(factory)
        {
            _accessToken = accessToken;
            _authenticationScheme = authenticationScheme;
        }

        protected override async Task<HttpRequestMessage> CreateRequestMessage(
            Uri requestUri,
            CancellationToken cancellationToken)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, requestUri);
            // Runs synchronously; a missing token throws here while the request
            // is still being built.
            AddHeaders(message.Headers, cancellationToken);
            return message;
        }

        private void AddHeaders(HttpRequestHeaders headers,
            CancellationToken cancellationToken)
        {
            headers.Authorization = CreateAuthorizationHeader(cancellationToken);
        }


        /// <summary>
        /// A null, empty or blank token fails with an HttpClientException carrying status 500
        /// before any request is sent; the scheme is not checked.
        /// </summary>
        private AuthenticationHeaderValue CreateAuthorizationHeader(
            CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(_accessToken))
            {
                throw new HttpClientException(HttpStatusCode.InternalServerError, "Access token missing");
            }

            return new AuthenticationHeaderValue(_authenticationScheme, _accessToken);
        }
        protected override async Task<HttpRequestMessage> CreateRequestMessage(
            Uri requestUri,
            object data, 
            CancellationToken cancellationToken)
        {
            // Same body rule as AuthWebClient: HttpContent is passed through, anything else is
            // sent as JSON.
            var content = data as HttpContent ??
                               new StringContent(JsonConvert.SerializeObject(data),
                                   Encoding.UTF8, "application/json");

            // Placeholder verb; the base class overwrites it before sending.
            var message = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = content
            };
            AddHeaders(message.Headers, cancellationToken);
            return message;
        }


        /// <summary>
        /// Same parsing rules as AuthWebClient: string passes through raw, other types are
        /// JSON-deserialized.
        /// </summary>
        protected override async Task<T> ParseResponseMessage<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response.Content == null)
            {
                return await Task.FromException<T>
                    (new HttpClientException(HttpStatusCode.InternalServerError, "Http Response Content is empty"));
            }

            // The whole body is buffered as a string before parsing, so both branches below see
            // the same text.
            var content = await response.Content.ReadAsStringAsync();

            try
            {
                if (typeof(T) == typeof(string))
                {
                    // The cast goes through object because T is only known at run time to be
                    // string.
                    return (T) (object) content;
                }

                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception e)
            {
                // The original parse error is kept as the inner exception.
                return await Task.FromException<T>
                    (
                    new Exception("Http Response Content could not be deserialized", e)
                    );
            }
        }
    }
}
