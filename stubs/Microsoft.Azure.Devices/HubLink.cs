// Stand-in for the IoT Hub SDK packages (Microsoft.Azure.Devices and Microsoft.Azure.Devices.Client),
// which no registry serves: the plain HTTP link to the hub that the cloud stand-in serves.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Azure.Devices
{
    /// <summary>
    /// Signed JSON requests to the hub at http://{host}/hub/. The signature is the HMAC-SHA256 of
    /// the resource (a device id, or the service's key name) under the base64 key.
    /// </summary>
    internal sealed class HubLink
    {
        private readonly HttpClient _http;
        private readonly string _authorization;
        private readonly Func<HttpStatusCode, string, Exception> _error;

        public HubLink(string hostName, string resource, string key, Func<HttpStatusCode, string, Exception> error)
        {
            // Long polls and method calls are bounded by the hub and the callers' tokens.
            _http = new HttpClient { BaseAddress = new Uri($"http://{hostName}/hub/"), Timeout = Timeout.InfiniteTimeSpan };
            using (var hmac = new HMACSHA256(Convert.FromBase64String(key)))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource)));
                _authorization = $"SharedAccessSignature sr={Uri.EscapeDataString(resource)}&sig={Uri.EscapeDataString(signature)}";
            }

            _error = error;
        }

        /// <summary>
        /// Reads HostName, SharedAccessKeyName and SharedAccessKey from a service connection string.
        /// </summary>
        public static HubLink FromConnectionString(string connectionString, Func<HttpStatusCode, string, Exception> error)
        {
            var parts = connectionString.Split(';')
                .Select(part => part.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);
            return new HubLink(parts["HostName"], parts["SharedAccessKeyName"], parts["SharedAccessKey"], error);
        }

        /// <summary>
        /// The service-side error for a refused call: 504 is a device that did not answer in time.
        /// </summary>
        public static Exception ServiceError(HttpStatusCode status, string message)
        {
            switch (status)
            {
                case HttpStatusCode.NotFound: return new Common.Exceptions.DeviceNotFoundException(message);
                case HttpStatusCode.Conflict: return new Common.Exceptions.DeviceAlreadyExistsException(message);
                case HttpStatusCode.GatewayTimeout: return new TimeoutException(message);
                default: return new Common.Exceptions.IotHubException($"{(int)status}: {message}");
            }
        }

        /// <summary>
        /// Any status but success throws the caller's exception for it; no content gives default(T).
        /// </summary>
        public async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                request.Headers.TryAddWithoutValidation("Authorization", _authorization);
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }

                using (var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw _error(response.StatusCode, text);
                    }

                    return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
                }
            }
        }
    }
}
