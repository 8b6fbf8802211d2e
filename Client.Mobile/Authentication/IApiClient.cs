/*
 * HTTP verb operations against a service path, each cancellable; generic overloads return the
 * parsed reply, the others only confirm success.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Mobile.Authentication
{
    public interface IApiClient
    {
        /// <summary>
        /// The only member returning the raw response, which the caller must dispose; the others
        /// handle disposal themselves.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string path, CancellationToken cancellationToken);
        Task<T> GetAsync<T>(string requestUri, CancellationToken cancellationToken);
        Task<T> GetAsync<T>(string requestUri, object data, CancellationToken cancellationToken);
        Task PostAsync(string requestUri, object data, CancellationToken cancellationToken);
        Task<T> PostAsync<T>(string requestUri, object data, CancellationToken cancellationToken);
        Task DeleteAsync(string requestUri, CancellationToken cancellationToken);
        Task<T> DeleteAsync<T>(string requestUri, CancellationToken cancellationToken);
        Task PutAsync(string requestUri, object data, CancellationToken cancellationToken);
        Task<T> PutAsync<T>(string requestUri, object data, CancellationToken cancellationToken);
    }
}
