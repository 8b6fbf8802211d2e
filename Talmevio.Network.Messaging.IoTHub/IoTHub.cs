/*
 * Connects services and clients through Azure IoT Hub in both directions. On the service side,
 * IoTHubPublisher sends cloud-to-device messages to a device id, IoTHubDirectMethod invokes direct
 * methods and wraps their results, and IoTHubRegistry registers devices and queries which of them
 * are connected. All three build their SDK clients from the one connection string in
 * AzureIoTHubConfig. On the device side, IoTHubClientSubscriber registers when it has no key,
 * opens an MQTT DeviceClient and then loops: each received message is deserialized into a
 * MessagePayload, resolved to an action type through the container and executed. Direct-method
 * calls go to a default handler that does the same with a MethodPayload, and the subscriber keeps
 * one client across passes, rebuilding it only after errors that close it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LightInject;
using Talmevio.Abstractions;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.IoTHub;
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Client.Exceptions;
using Microsoft.Extensions.Logging;
using Microsoft.Azure.Devices.Common.Exceptions;
using Newtonsoft.Json;

namespace Talmevio.Network.Messaging.IoTHub
{
    public class AzureIoTHubConfig
    {
        public string NotificationConnectionString { get; set; }
    }

    public sealed class IoTHubClientSubscriber : IDisposable
    {
        /// <summary>
        /// Called with the client id when the current registration has no key; its result replaces
        /// _registration and supplies the key and hub host name used to connect.
        /// </summary>
        private readonly Func<string, CancellationToken, Task<IoTHubRegistration>> _registerClient;
        private readonly IServiceContainer _container;
        private readonly ILogger<IoTHubClientSubscriber> _logger;
        /// <summary>
        /// Set by StopListening; the receive loop checks it alongside the token, so it stops
        /// waiting for new messages.
        /// </summary>
        private readonly ManualResetEventSlim _stopListening;
        /// <summary>
        /// Replaced with a key-less copy after device-not-found or unauthorized errors, which
        /// forces a new registration on the next pass.
        /// </summary>
        private IoTHubRegistration _registration;
        /// <summary>
        /// Null means there is no open connection; CreateDeviceClient builds a client only in that
        /// state, and CloseDeviceClientAsync sets the field back to null.
        /// </summary>
        private DeviceClient _deviceClient;
        /// <summary>
        /// Created once and cancelled by StopListening. It is never replaced, so once stopped, a
        /// later StartListeningAsync on the same instance leaves its loop at once and only closes
        /// the client.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public IoTHubClientSubscriber(IoTHubRegistration registration,
            Func<string, CancellationToken, Task<IoTHubRegistration>> registerClient,
            IServiceContainer container,
            ILoggerFactory loggerFactory)
        {
            _registration = registration;
            _registerClient = registerClient;
            _container = container;
            _logger = loggerFactory.CreateLogger<IoTHubClientSubscriber>();
            _stopListening = new ManualResetEventSlim();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public Task StartListeningAsync(CancellationToken parentCancellationToken)
        {
            return StartListeningAsync(null, parentCancellationToken);
        }

        public async Task StartListeningAsync(Action hasStartedListening, CancellationToken parentCancellationToken)
        {
            // Links the caller's token with the internal one, so either cancelling the parent or
            // calling StopListening ends the loop.
            var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(parentCancellationToken, _cancellationTokenSource.Token);
            var cancellationToken = tokenSource.Token;

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Each pass reuses the open client if there is one, waits for a single
                    // cloud-to-device message and runs the action built from it.
                    await CreateDeviceClient(hasStartedListening, cancellationToken);
                    var action = await GetNextActionAsync(cancellationToken);
                    // While stopping, GetNextActionAsync returns a no-op action instead of
                    // throwing; this check keeps that action from running and ends the pass
                    // through the OperationCanceledException catch.
                    cancellationToken.ThrowIfCancellationRequested();
                    await action.ExecuteAsync(cancellationToken);
                }
                catch (Microsoft.Azure.Devices.Client.Exceptions.DeviceNotFoundException)
                {
                    // The device is missing from the registry, so its key is dropped with the old
                    // client; the next pass registers it again and connects with the new key. That
                    // registration runs inside the try, so a failed one is handled like any other
                    // error instead of ending the loop.
                    _registration = new IoTHubRegistration { ClientId = _registration.ClientId };
                    await CloseDeviceClientAsync(cancellationToken);
                }
                catch (Microsoft.Azure.Devices.Client.Exceptions.UnauthorizedException)
                {
                    // Rejected credentials get the same handling as a missing device: the key is
                    // dropped and the client closed, so the next pass registers again.
                    _registration = new IoTHubRegistration { ClientId = _registration.ClientId };
                    await CloseDeviceClientAsync(cancellationToken);
                }
                catch (TimeoutException ex)
                {
                    // A timeout with exactly this message keeps the current client and retries
                    // straight away without logging; any other timeout closes the client and is
                    // logged, so the next pass connects afresh.
                    if (ex.Message == "Operation timeout expired.")
                    {
                        continue;
                    }

                    await CloseDeviceClientAsync(cancellationToken);
                    _logger.LogError(ex, ex.Message);
                }
                catch (Microsoft.Azure.Devices.Client.Exceptions.IotHubException ex)
                {
                    // A receiver-closed error retries with the same client and is not logged;
                    // other hub errors close the client first and are logged.
                    if (ex.Message.StartsWith("'receiver") && ex.Message.EndsWith(" is closed"))
                    {
                        continue;
                    }

                    await CloseDeviceClientAsync(cancellationToken);
                    _logger.LogError(ex, ex.Message);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, ex.Message);
                    // Unknown errors keep the client and wait five seconds so a repeating failure
                    // does not spin the loop. Stopping during the wait ends it at once.
                    try
                    {
                        await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }

            // Stopping also closes the connection, so the hub no longer counts the device as connected.
            await CloseDeviceClientAsync(cancellationToken);
            tokenSource.Dispose();
        }

        /// <summary>
        /// Errors from closing are logged and swallowed, and the finally block clears the field
        /// whatever happens, so the next CreateDeviceClient builds a new client.
        /// </summary>
        private async Task CloseDeviceClientAsync(CancellationToken cancellationToken)
        {
            if (_deviceClient == null) return;
            try
            {
                // A cancelled token is swapped for CancellationToken.None so that the close still
                // runs while the listener is stopping.
                var token = cancellationToken.IsCancellationRequested ? CancellationToken.None : cancellationToken;
                await _deviceClient.CloseAsync(token);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
            }
            finally
            {
                _deviceClient = null;
            }
        }

        private async Task CreateDeviceClient(Action hasStartedListening, CancellationToken cancellationToken)
        {
            // An open client is kept across passes; the rest of the method runs only after the
            // client has been closed or never opened.
            if (_deviceClient != null) return;
            // A missing key, either at start or after a reset in the error handlers, triggers
            // registration; the returned registration also supplies the host name used by
            // CreateSubscriber.
            if (string.IsNullOrWhiteSpace(_registration.ClientKey))
            {
                _registration = await _registerClient.Invoke(_registration.ClientId, cancellationToken);
            }

            CreateSubscriber(cancellationToken);

            // Setup receiving of cloud-to-device messages
            _logger.LogInformation("Starting to receive cloud-to-device messages from service...");
            await RegisterDefaultMethodHandlerAsync();
            // Runs on every new connection, not only the first, so a reconnect after an error
            // calls it again.
            hasStartedListening?.Invoke();
        }

        /// <summary>
        /// Default handler for each direct method the hub delivers. The request JSON becomes an
        /// IMethodAction, and its result is returned with the action's code as the status; any
        /// failure becomes status 400 with a body of the form {"message": "..."}.
        /// </summary>
        private async Task<MethodResponse> ClientNotificationHandler(MethodRequest methodRequest, object userContext)
        {
            //Parse
            try
            {
                var action = JsonToAction(methodRequest.DataAsJson);
                // The handler has no caller token, so the action runs without cancellation.
                var result = await action.ExecuteAsync(CancellationToken.None);
                return new MethodResponse(result.GetPayloadAsJsonData(), result.Code);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ClientNotificationHandler: " + ex.Message);
                return new MethodResponse(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { message = ex.Message })), 400);
            }
        }

        private void CreateSubscriber(CancellationToken cancellationToken)
        {
            try
            {
                // Authenticates with the registered symmetric key over MQTT; the handler set below
                // only logs connection status changes.
                var authenticationMethod = new DeviceAuthenticationWithRegistrySymmetricKey(_registration.ClientId, _registration.ClientKey);
                _deviceClient = DeviceClient.Create(_registration.NotificationHostname, authenticationMethod, Microsoft.Azure.Devices.Client.TransportType.Mqtt);
                _deviceClient.SetConnectionStatusChangesHandler(ConnectionStatusChanges);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CreateDeviceClient: " + ex.Message);
                // Waits up to five seconds, less if the token is cancelled, before rethrowing into
                // StartListeningAsync's handlers, which slows down repeated construction failures.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                throw;
            }
        }

        private void ConnectionStatusChanges(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            _logger.LogWarning($"Client '{_registration.ClientId}: Connection status changed to '{status}' ({reason})");
        }

        public async Task RegisterDefaultMethodHandlerAsync()
        {
            await _deviceClient.SetMethodDefaultHandlerAsync(ClientNotificationHandler, null);
        }

        /// <summary>
        /// A null payload, which the receive loop returns only when stopping, yields a no-op
        /// action.
        /// </summary>
        public async Task<INotificationAction> GetNextActionAsync(CancellationToken cancellationToken)
        {
            var payload = await GetNotificationPayload(cancellationToken);
            if (payload == null)
            {
                return this.NoOpAction();
            }

            var notificationAction = this.PayloadToAction<INotificationAction>(payload);
            notificationAction.Topic = _registration.ClientId;

            return notificationAction;
        }

        /// <summary>
        /// The action type is resolved through the container from the type name in the payload. A
        /// null instance is caught by the check below, while an instance that is not a T fails at
        /// the cast.
        /// </summary>
        private T PayloadToAction<T>(MessagePayload payload) where T : IMessageActionBase
        {
            //Get Type from the payload.
            var actionInstance = (T)_container.GetInstance(SystemTypes.InferType(payload.TypeName));

            if (actionInstance == null)
            {
                throw new Exception($"Type '{payload.TypeName}' does not implement IMessageAction");
            }

            actionInstance.MessageId = payload.MessageId;

            //Set values to fields
            actionInstance.SetProperties(payload);
            return actionInstance;
        }

        private async Task<MessagePayload> GetNotificationPayload(CancellationToken cancellationToken)
        {
            // Loops until a message parses or listening stops; a null from ReceiveAsync simply
            // starts another wait.
            while (!cancellationToken.IsCancellationRequested && !_stopListening.IsSet)
            {
                var receivedMessage = await _deviceClient.ReceiveAsync(cancellationToken);
                if (receivedMessage != null)
                {
                    // The message is completed before it is parsed, so one that fails to
                    // deserialize has already been removed from the hub queue and is skipped with
                    // a warning rather than delivered again.
                    await _deviceClient.CompleteAsync(receivedMessage, cancellationToken);
                    try
                    {
                        var messageData = receivedMessage.GetBytes();
                        return JsonConvert.DeserializeObject<MessagePayload>(Encoding.UTF8.GetString(messageData));
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning("Message was serialized with old serializer: " + ex);
                        continue;
                    }
                }
            }

            // Reached only when cancelled or stopped; GetNextActionAsync turns this into a no-op
            // action.
            return null;
        }

        /// <summary>
        /// Both signals are needed: the event ends the receive loop between messages, and the
        /// cancel interrupts a pending ReceiveAsync and ends the outer loop.
        /// </summary>
        public void StopListening()
        {
            _stopListening.Set();
            _cancellationTokenSource.Cancel();
        }

        public void Dispose()
        {
            StopListening();
        }

        /// <summary>
        /// Deserializes the direct-method body, which CreateDirectMethod fills with the whole
        /// serialized MethodPayload; the JSON literal null yields a no-op action.
        /// </summary>
        public IMethodAction JsonToAction(string dataAsJson)
        {
            var payload = JsonConvert.DeserializeObject<MethodPayload>(dataAsJson);
            if (payload == null)
            {
                return this.NoOpAction();
            }

            var directMethodAction = this.PayloadToAction<IMethodAction>(payload);
            directMethodAction.Topic = _registration.ClientId;

            return directMethodAction;
        }

        public NoOpAction NoOpAction()
        {
            var action = _container.GetInstance<NoOpAction>();
            // Both the message path and the direct-method path return this action whenever there
            // is no payload.
            action.Message = "Payload is not NotificationPayload";
            return action;
        }
    }

    public class IoTHubDirectMethod : IIoTHubDirectMethod
    {
        /// <summary>
        /// Created on the first call and shared by later ones; Lazy's default mode runs the factory
        /// only once, even when several first calls happen at the same time.
        /// </summary>
        private readonly Lazy<ServiceClient> _serviceClientLazy;

        public IoTHubDirectMethod(AzureIoTHubConfig config)
        {
            _serviceClientLazy = new Lazy<ServiceClient>(() =>
            {
                return ServiceClient.CreateFromConnectionString(config.NotificationConnectionString);
            });
        }

        public async Task<IIoTHubDirectMethodResult> CallMethod(string clientId, MethodPayload payload, TimeSpan timeout, CancellationToken cancellationToken)
        {
            var deviceMethod = CreateDirectMethod(payload);
            // The response timeout is the given timeout plus the larger of 5 s and 110% of it: 10
            // s gives 10 + max(5, 11) = 21 s, and 2 s gives 2 + max(5, 2.2) = 7 s. The connection
            // timeout is the given value unchanged.
            deviceMethod.ResponseTimeout = timeout.Add(TimeSpan.FromMilliseconds(Math.Max(5000, timeout.TotalMilliseconds * 1.1)));
            deviceMethod.ConnectionTimeout = timeout;

            var serviceClient = _serviceClientLazy.Value;
            var deviceMethodResult = await serviceClient.InvokeDeviceMethodAsync(clientId, deviceMethod, cancellationToken);

            return CreateResult(deviceMethodResult);
        }

        /// <summary>
        /// This overload leaves both timeouts at the CloudToDeviceMethod defaults.
        /// </summary>
        public async Task<IIoTHubDirectMethodResult> CallMethod(string clientId, MethodPayload payload, CancellationToken cancellationToken)
        {
            var deviceMethod = CreateDirectMethod(payload);

            var serviceClient = _serviceClientLazy.Value;
            var deviceMethodResult = await serviceClient.InvokeDeviceMethodAsync(clientId, deviceMethod, cancellationToken);

            return CreateResult(deviceMethodResult);
        }

        private CloudToDeviceMethod CreateDirectMethod(MethodPayload payload)
        {
            var deviceMethod = new CloudToDeviceMethod(methodName: payload.MethodName);
            // The whole payload, method name included, becomes the method body, which the device
            // side reads back as a MethodPayload in JsonToAction.
            deviceMethod.SetPayloadJson(JsonConvert.SerializeObject(payload));
            return deviceMethod;
        }

        private IIoTHubDirectMethodResult CreateResult(CloudToDeviceMethodResult deviceMethodResult)
        {
            return new IoTHubDirectMethodResult(deviceMethodResult);
        }
    }

    /// <summary>
    /// Exposes only the JSON payload and the status of the SDK result.
    /// </summary>
    public class IoTHubDirectMethodResult : IIoTHubDirectMethodResult
    {
        private readonly CloudToDeviceMethodResult _innerResult;

        public IoTHubDirectMethodResult(CloudToDeviceMethodResult innerResult)
        {
            _innerResult = innerResult;
        }

        public string GetPayloadAsJson()
        {
            return _innerResult.GetPayloadAsJson();
        }

        public int Status => _innerResult.Status;

    }

    /// <summary>
    /// Sends each notification as a cloud-to-device message addressed by topic, which serves as the
    /// device id.
    /// </summary>
    public class IoTHubPublisher : INotificationPublisher
    {
        private readonly ServiceClient _serviceClient;

        public IoTHubPublisher(AzureIoTHubConfig config)
        {
            _serviceClient = ServiceClient.CreateFromConnectionString(config.NotificationConnectionString);
        }

        public void EnqueueNotification(string topic, NotificationPayload payload)
        {
            // Fire-and-forget: the caller neither waits for the send nor sees whether it failed.
            Task.Run(async () =>
            {
                await SendNotificationAsync(topic, payload, CancellationToken.None);
            });
        }

        public Task SendNotificationAsync(string topic, NotificationPayload payload, CancellationToken cancellationToken)
        {
            // A blank topic has no device to address, so nothing is sent.
            if (string.IsNullOrWhiteSpace(topic))
                return Task.CompletedTask;
            var json = JsonConvert.SerializeObject(payload);

            var message = new Microsoft.Azure.Devices.Message(Encoding.UTF8.GetBytes(json));
            // A zero time-to-live sets no expiry on the message; otherwise a 30 s value, for
            // example, makes the message expire 30 s after it is built.
            if(payload.TimeToLive != TimeSpan.Zero)
            {
                message.CreationTimeUtc = DateTime.UtcNow;
                message.ExpiryTimeUtc = DateTime.UtcNow.Add(payload.TimeToLive);
            }
            // The topic is the target device id, and the send itself is given 60 seconds.
            return _serviceClient.SendAsync(topic, message, TimeSpan.FromSeconds(60));
        }
    }

    /// <summary>
    /// An empty ClientKey makes IoTHubClientSubscriber register before connecting;
    /// NotificationHostname is the hub host it connects to.
    /// </summary>
    public class IoTHubRegistration
    {
        public string ClientKey { get; set; }
        public string NotificationHostname { get; set; }
        public string ClientId { get; set; }
    }

    public class IoTHubRegistry : IIoTHubRegistry
    {
        private readonly RegistryManager _registryManager;
        private readonly AzureIoTHubConfig _config;

        public IoTHubRegistry(AzureIoTHubConfig config)
        {
            _config = config;
            _registryManager = RegistryManager.CreateFromConnectionString(config.NotificationConnectionString);
        }

        /// <summary>
        /// Creating the device first and fetching it only on DeviceAlreadyExistsException means a
        /// repeat call returns the existing device's primary key instead of failing.
        /// </summary>
        public async Task<string> AddOrGetClientRegistration(string clientId)
        {
            Microsoft.Azure.Devices.Device device;

            try
            {
                device = await _registryManager.AddDeviceAsync(new Microsoft.Azure.Devices.Device(clientId));
            }
            catch (Microsoft.Azure.Devices.Common.Exceptions.DeviceAlreadyExistsException)
            {
                device = await _registryManager.GetDeviceAsync(clientId);
            }

            return device.Authentication.SymmetricKey.PrimaryKey;
        }

        //Returns clientIds that are connected until condition is satisfied.
        public async Task<IEnumerable<string>> GetConnectedClients(IEnumerable<string> clientIds, Func<IEnumerable<string>, bool> condition)
        {

            var result = new List<string>();
            // Ids containing a single quote are left out before joining: ["a", "b"] becomes a',
            // 'b, which the query's quotes turn into ['a', 'b'].
            var subscriberPredicate = string.Join("', '", clientIds.Where(id => id == null || !id.Contains("'")));
            // When the joined text is blank, an empty list is returned without querying.
            if (string.IsNullOrWhiteSpace(subscriberPredicate))
            {
                return result;
            }

            var query = $"SELECT * FROM devices where deviceId in ['{subscriberPredicate}']";
            var azureQuery = _registryManager.CreateQuery(query);
            // Results arrive in pages. The condition is checked with the list so far after each
            // connected id is added, so a condition like list.Count >= 3 stops at the third
            // connected device without reading further pages; if it never holds, all connected ids
            // are returned.
            while (azureQuery.HasMoreResults)
            {
                var resultBatch = await azureQuery.GetNextAsTwinAsync();

                foreach (var item in resultBatch)
                {
                    if (item.ConnectionState == DeviceConnectionState.Connected)
                    {
                        result.Add(item.DeviceId);

                        //Return the found subscribers if given condition is satisfied.
                        if (condition(result))
                        {
                            return result;
                        }
                    }
                }
            }

            return result;
        }
    }
}
