// Stand-in for the IoT Hub SDK package Microsoft.Azure.Devices, which no registry serves: the
// service side of the hub that the cloud stand-in serves (cloud-to-device messages and direct
// methods), over plain HTTP.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Azure.Devices
{
    /// <summary>
    /// Queues messages for devices and calls their direct methods through the hub.
    /// </summary>
    public sealed class ServiceClient
    {
        private readonly HubLink _hub;

        private ServiceClient(HubLink hub)
        {
            _hub = hub;
        }

        public static ServiceClient CreateFromConnectionString(string connectionString)
        {
            return new ServiceClient(HubLink.FromConnectionString(connectionString, HubLink.ServiceError));
        }

        /// <summary>
        /// The hub keeps the message until the device completes it; once expired it is dropped.
        /// </summary>
        public async Task SendAsync(string deviceId, Message message, TimeSpan timeout)
        {
            using (var cancellation = new CancellationTokenSource(timeout))
            {
                var expiry = message.ExpiryTimeUtc == default(DateTime) ? (DateTime?)null : message.ExpiryTimeUtc;
                await _hub.SendAsync<object>(HttpMethod.Post, $"devices/{Uri.EscapeDataString(deviceId)}/messages",
                    new { body = message.Bytes, expiryTimeUtc = expiry }, cancellation.Token);
            }
        }

        /// <summary>
        /// A device not online within ConnectionTimeout throws DeviceNotFoundException; no answer
        /// within ResponseTimeout throws TimeoutException.
        /// </summary>
        public Task<CloudToDeviceMethodResult> InvokeDeviceMethodAsync(string deviceId, CloudToDeviceMethod cloudToDeviceMethod, CancellationToken cancellationToken)
        {
            return _hub.SendAsync<CloudToDeviceMethodResult>(HttpMethod.Post, $"devices/{Uri.EscapeDataString(deviceId)}/methods", new
            {
                methodName = cloudToDeviceMethod.MethodName,
                payload = cloudToDeviceMethod.PayloadJson,
                connectTimeoutInSeconds = cloudToDeviceMethod.ConnectionTimeout.TotalSeconds,
                responseTimeoutInSeconds = cloudToDeviceMethod.ResponseTimeout.TotalSeconds
            }, cancellationToken);
        }
    }

    /// <summary>
    /// A cloud-to-device message; an ExpiryTimeUtc left unset means it does not expire.
    /// </summary>
    public sealed class Message
    {
        public Message(byte[] byteArray)
        {
            Bytes = byteArray;
        }

        internal byte[] Bytes { get; }

        public DateTime CreationTimeUtc { get; set; }

        public DateTime ExpiryTimeUtc { get; set; }
    }

    public sealed class CloudToDeviceMethod
    {
        public CloudToDeviceMethod(string methodName)
        {
            MethodName = methodName;
        }

        internal string MethodName { get; }

        internal string PayloadJson { get; private set; }

        /// <summary>
        /// How long the hub waits for the device to be online; zero means it must be online now.
        /// </summary>
        public TimeSpan ConnectionTimeout { get; set; }

        public TimeSpan ResponseTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public void SetPayloadJson(string json)
        {
            PayloadJson = json;
        }
    }

    public sealed class CloudToDeviceMethodResult
    {
        [JsonProperty]
        public int Status { get; private set; }

        [JsonProperty("payload")]
        private string Payload { get; set; }

        public string GetPayloadAsJson()
        {
            return Payload;
        }
    }
}
