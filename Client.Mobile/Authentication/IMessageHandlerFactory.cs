/*
 * Supplies the HTTP handler and base URI that an API client is built on.
 */
using System.Net.Http;

namespace Client.Mobile.Authentication
{
    public interface IMessageHandlerFactory
    {
        HttpMessageHandler GetMessageHandler();
        string BaseUri { get; }
    }
}
