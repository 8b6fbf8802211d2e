// Stand-in for the IoT Hub SDK package Microsoft.Azure.Devices.Client, which no registry serves:
// the device side of the hub that the cloud stand-in serves, over plain HTTP with long polls.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client.Exceptions;
using Newtonsoft.Json;

namespace Microsoft.Azure.Devices.Client
{
    /// <summary>
    /// One device's link to the hub. The first call connects (an unknown device throws
    /// DeviceNotFoundException, a wrong key UnauthorizedException); once a method handler is set, a
    /// background long poll takes direct method calls and posts the handler's answers back.
    /// </summary>
    public sealed class DeviceClient
    {
        private readonly HubLink _hub;
        private readonly string _devicePath;
        private ConnectionStatusChangesHandler _statusHandler;
        private MethodCallback _methodHandler;
        private object _methodContext;
        private CancellationTokenSource _methodPolling;
        private volatile bool _open;

        private DeviceClient(HubLink hub, string deviceId)
        {
            _hub = hub;
            _devicePath = $"devices/{Uri.EscapeDataString(deviceId)}/";
        }

        /// <summary>
        /// The transport is not used: the stand-in always talks HTTP to http://{hostname}/hub/.
        /// </summary>
        public static DeviceClient Create(string hostname, DeviceAuthenticationWithRegistrySymmetricKey authenticationMethod, TransportType transportType)
        {
            var hub = new HubLink(hostname, authenticationMethod.DeviceId, authenticationMethod.Key, DeviceError);
            return new DeviceClient(hub, authenticationMethod.DeviceId);
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            _statusHandler = statusChangesHandler;
        }

        public async Task SetMethodDefaultHandlerAsync(MethodCallback methodHandler, object userContext)
        {
            _methodHandler = methodHandler;
            _methodContext = userContext;
            await OpenAsync(CancellationToken.None);
        }

        /// <summary>
        /// Waits for the next message until one comes; cancelling the token throws
        /// OperationCanceledException.
        /// </summary>
        public async Task<Message> ReceiveAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                await OpenAsync(cancellationToken);
                // The hub holds each poll for a while and answers no content when nothing came.
                var received = await SendAsync<Message>(HttpMethod.Get, "messages/next", null, cancellationToken);
                if (received != null)
                {
                    return received;
                }
            }
        }

        /// <summary>
        /// Removes the received message from the device's queue.
        /// </summary>
        public Task CompleteAsync(Message message, CancellationToken cancellationToken)
        {
            return SendAsync<object>(HttpMethod.Delete, "messages/" + Uri.EscapeDataString(message.LockToken), null, cancellationToken);
        }

        public async Task CloseAsync(CancellationToken cancellationToken)
        {
            if (!_open) return;
            _open = false;
            _methodPolling?.Cancel();
            _methodPolling = null;
            await SendAsync<object>(HttpMethod.Post, "close", null, cancellationToken);
            _statusHandler?.Invoke(ConnectionStatus.Disabled, ConnectionStatusChangeReason.ClientClose);
        }

        private async Task OpenAsync(CancellationToken cancellationToken)
        {
            if (!_open)
            {
                await SendAsync<object>(HttpMethod.Post, "connect", null, cancellationToken);
                _open = true;
                _statusHandler?.Invoke(ConnectionStatus.Connected, ConnectionStatusChangeReason.ConnectionOk);
            }

            if (_methodHandler != null && _methodPolling == null)
            {
                _methodPolling = new CancellationTokenSource();
                _ = PollMethodsAsync(_methodPolling.Token);
            }
        }

        private async Task PollMethodsAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var call = await SendAsync<MethodCall>(HttpMethod.Get, "methods/next", null, cancellationToken);
                    if (call == null) continue;

                    MethodResponse response;
                    try
                    {
                        response = await _methodHandler(new MethodRequest(call.Payload), _methodContext);
                    }
                    catch (Exception ex)
                    {
                        response = new MethodResponse(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { message = ex.Message })), 500);
                    }

                    var answer = new { status = response.Status, payload = Encoding.UTF8.GetString(response.Result ?? new byte[0]) };
                    await SendAsync<object>(HttpMethod.Post, "methods/" + Uri.EscapeDataString(call.RequestId), answer, cancellationToken);
                }
            }
            catch (Exception)
            {
                if (cancellationToken.IsCancellationRequested) return;
                // The link is lost: reported, and the next call connects again.
                _open = false;
                _methodPolling = null;
                _statusHandler?.Invoke(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.CommunicationError);
            }
        }

        private Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            return _hub.SendAsync<T>(method, _devicePath + path, body, cancellationToken);
        }

        private static Exception DeviceError(HttpStatusCode status, string message)
        {
            switch (status)
            {
                case HttpStatusCode.NotFound: return new DeviceNotFoundException(message);
                case HttpStatusCode.Unauthorized: return new UnauthorizedException(message);
                default: return new IotHubException($"{(int)status}: {message}");
            }
        }

        private sealed class MethodCall
        {
            public string RequestId { get; set; }

            public string Payload { get; set; }
        }
    }

    public sealed class DeviceAuthenticationWithRegistrySymmetricKey
    {
        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            DeviceId = deviceId;
            Key = key;
        }

        internal string DeviceId { get; }

        internal string Key { get; }
    }

    public enum TransportType
    {
        /// <summary>
        /// The SDK's TransportType has several more values (Amqp, Http1 and others); this stub has
        /// only Mqtt, and Create ignores it.
        /// </summary>
        Mqtt
    }

    /// <summary>
    /// A received cloud-to-device message; its lock token completes it.
    /// </summary>
    public sealed class Message
    {
        [JsonProperty]
        internal string LockToken { get; private set; }

        [JsonProperty]
        private byte[] Body { get; set; }

        /// <summary>
        /// Each call returns the same array here, unlike the SDK's Message, whose body can be read
        /// only once and throws InvalidOperationException on a second read.
        /// </summary>
        public byte[] GetBytes()
        {
            return Body;
        }
    }

    public sealed class MethodRequest
    {
        internal MethodRequest(string dataAsJson)
        {
            DataAsJson = dataAsJson;
        }

        /// <summary>
        /// The SDK's MethodRequest also carries the method's Name; this stub passes only the
        /// payload, so a default handler cannot tell calls apart.
        /// </summary>
        public string DataAsJson { get; }
    }

    public sealed class MethodResponse
    {
        public MethodResponse(byte[] result, int status)
        {
            Result = result;
            Status = status;
        }

        internal byte[] Result { get; }

        internal int Status { get; }
    }

    public delegate Task<MethodResponse> MethodCallback(MethodRequest methodRequest, object userContext);

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);

    public enum ConnectionStatus
    {
        /// <summary>
        /// The SDK also has Disconnected_Retrying; this stub never reconnects on its own and
        /// reports only these three.
        /// </summary>
        Connected,
        Disconnected,
        Disabled
    }

    public enum ConnectionStatusChangeReason
    {
        /// <summary>
        /// The SDK spells its reasons with underscores (Connection_Ok, Communication_Error,
        /// Client_Close) and has more of them.
        /// </summary>
        ConnectionOk,
        CommunicationError,
        ClientClose
    }
}
