// Stand-in for the IoT Hub SDK package Microsoft.Azure.Devices, which no registry serves: the
// device registry of the hub that the cloud stand-in serves, over plain HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Azure.Devices
{
    /// <summary>
    /// Adds and reads devices and queries their connection state.
    /// </summary>
    public sealed class RegistryManager
    {
        private readonly HubLink _hub;

        private RegistryManager(HubLink hub)
        {
            _hub = hub;
        }

        public static RegistryManager CreateFromConnectionString(string connectionString)
        {
            return new RegistryManager(HubLink.FromConnectionString(connectionString, HubLink.ServiceError));
        }

        /// <summary>
        /// The hub gives the new device a random key; an existing id throws DeviceAlreadyExistsException.
        /// </summary>
        public Task<Device> AddDeviceAsync(Device device)
        {
            return _hub.SendAsync<Device>(HttpMethod.Put, "devices/" + Uri.EscapeDataString(device.Id), null, CancellationToken.None);
        }

        public Task<Device> GetDeviceAsync(string deviceId)
        {
            return _hub.SendAsync<Device>(HttpMethod.Get, "devices/" + Uri.EscapeDataString(deviceId), null, CancellationToken.None);
        }

        /// <summary>
        /// The hub reads the ids of a "deviceId in ['a', 'b']" clause; without one it lists all devices.
        /// </summary>
        public Query CreateQuery(string sqlQueryString)
        {
            return new Query(_hub, sqlQueryString);
        }
    }

    public sealed class Device
    {
        public Device(string id)
        {
            Id = id;
        }

        public string Id { get; }

        [JsonProperty]
        public AuthenticationMechanism Authentication { get; private set; }
    }

    public sealed class AuthenticationMechanism
    {
        [JsonProperty]
        public SymmetricKey SymmetricKey { get; private set; }
    }

    public sealed class SymmetricKey
    {
        [JsonProperty]
        public string PrimaryKey { get; private set; }
    }

    /// <summary>
    /// Pages through a query's results; each page names where the next one starts.
    /// </summary>
    public sealed class Query
    {
        private readonly HubLink _hub;
        private readonly string _query;
        private string _continuationToken;

        internal Query(HubLink hub, string query)
        {
            _hub = hub;
            _query = query;
        }

        public bool HasMoreResults { get; private set; } = true;

        public async Task<IEnumerable<Twin>> GetNextAsTwinAsync()
        {
            var page = await _hub.SendAsync<TwinPage>(HttpMethod.Post, "devices/query", new { query = _query, continuationToken = _continuationToken }, CancellationToken.None);
            _continuationToken = page.ContinuationToken;
            HasMoreResults = _continuationToken != null;
            return page.Items;
        }

        private sealed class TwinPage
        {
            public List<Twin> Items { get; set; }

            public string ContinuationToken { get; set; }
        }
    }

    public sealed class Twin
    {
        [JsonProperty]
        public string DeviceId { get; private set; }

        [JsonProperty]
        public DeviceConnectionState ConnectionState { get; private set; }
    }

    public enum DeviceConnectionState
    {
        Disconnected,
        Connected
    }
}
