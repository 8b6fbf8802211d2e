/*
 * Creates one HttpClientHandler per factory and returns that same instance on every call, with an
 * optional base URI.
 */
using System.Net.Http;

namespace Client.Mobile.Authentication
{
    public class MessageHandlerFactory : IMessageHandlerFactory
    {
        private readonly HttpMessageHandler _httpClientHandler;

        /// <summary>
        /// Stays empty unless given, in which case HttpClientBase expects absolute request paths.
        /// </summary>
        public string BaseUri { get; } = "";

        public MessageHandlerFactory()
        {
            _httpClientHandler = new HttpClientHandler();
        }

        public MessageHandlerFactory(string baseUri)
        {
            BaseUri = baseUri;
            _httpClientHandler = new HttpClientHandler();
        }

        public HttpMessageHandler GetMessageHandler()
        {
            return _httpClientHandler;
        }
    }

    /// <summary>
    /// Adds only the type parameter; both constructors forward to the base.
    /// </summary>
    public class MessageHandlerFactory<T> : MessageHandlerFactory, IMessageHandlerFactory<T>
    {
        public MessageHandlerFactory()
        {
        }

        public MessageHandlerFactory(string baseUri) : base(baseUri)
        {
        }
    }
}
