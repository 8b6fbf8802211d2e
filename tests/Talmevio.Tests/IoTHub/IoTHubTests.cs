/*
 * Integration tests that run the hub client classes against the in-process cloud from
 * HubCloudFixture. The registry issues device keys and lists connected devices, the publisher
 * sends notifications, IoTHubDirectMethod calls device methods, and IoTHubClientSubscriber listens
 * and hands each action to an execution resolved from a LightInject container. Each test uses a
 * fresh client id, so tests that share the fixture's cloud never see each other's devices or
 * messages. A test must await ListenAsync before sending, because it returns only after the
 * subscriber reports that it is listening. Executed notifications land in Receiver's channel, and
 * the test reads them with a timeout.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using LightInject;
using Microsoft.Azure.Devices;
using Microsoft.Extensions.Logging.Abstractions;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.IoTHub;
using Talmevio.Network.Messaging.Messages;
using Xunit;

namespace Talmevio.Tests.IoTHub
{
    public class IoTHubTests : IClassFixture<HubCloudFixture>
    {
        /// <summary>
        /// Timeout for reading an executed action; ListenAsync allows three times this long.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        readonly HubCloudFixture _cloud;
        readonly IoTHubRegistry _registry;
        readonly IoTHubPublisher _publisher;

        public IoTHubTests(HubCloudFixture cloud)
        {
            _cloud = cloud;
            _registry = new IoTHubRegistry(cloud.Config);
            _publisher = new IoTHubPublisher(cloud.Config);
        }

        /// <summary>
        /// Records the status changes the subscriber executes and answers connectivity checks with Method.
        /// </summary>
        sealed class Receiver : INotificationExecution<PrintJobStatusChangedAction>, IMethodExecution<CheckDeviceConnectivityAction>
        {
            /// <summary>
            /// Unbounded, so writing never waits for a reader; tests pick actions up later with a
            /// timeout.
            /// </summary>
            public Channel<PrintJobStatusChangedAction> Executed { get; } = Channel.CreateUnbounded<PrintJobStatusChangedAction>();

            /// <summary>
            /// Set by each test that expects direct calls; the connectivity test swaps it between
            /// calls to change the answer.
            /// </summary>
            public Func<CheckDeviceConnectivityAction, MethodActionResult> Method { get; set; }

            public Task NotificationExecuteAsync(PrintJobStatusChangedAction action, CancellationToken cancellationToken)
                => Executed.Writer.WriteAsync(action, cancellationToken).AsTask();

            /// <summary>
            /// An exception from Method is thrown by this call itself rather than inside the
            /// returned task; the direct-method test expects the subscriber to answer it with
            /// status 400 and the exception's message.
            /// </summary>
            public Task<MethodActionResult> MethodExecuteAsync(CheckDeviceConnectivityAction action, CancellationToken cancellationToken)
                => Task.FromResult(Method(action));
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test gets its own device id.
        /// </summary>
        static string NewId() => "test-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// 32 random bytes in Base64, a key the registry never issued for the device.
        /// </summary>
        static string RandomKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

        /// <summary>
        /// Default re-registration callback: gets the device's existing or new key from the
        /// registry and points it at the fixture's host.
        /// </summary>
        async Task<IoTHubRegistration> RegisterAsync(string clientId, CancellationToken cancellationToken)
            => new IoTHubRegistration { ClientId = clientId, ClientKey = await _registry.AddOrGetClientRegistration(clientId), NotificationHostname = _cloud.HostName };

        /// <summary>
        /// Starts a subscriber with the given key and returns once it listens; disposing it stops it.
        /// </summary>
        async Task<IoTHubClientSubscriber> ListenAsync(Receiver receiver, string clientId, string key,
            Func<string, CancellationToken, Task<IoTHubRegistration>> registerClient = null)
        {
            // The three action types are registered so the subscriber can build them; the receiver
            // is registered as the execution for two of them. Per the test comment below,
            // NoOpAction answers calls whose payload cannot be read.
            var container = new ServiceContainer();
            container.Register<NoOpAction>();
            container.Register<PrintJobStatusChangedAction>();
            container.Register<CheckDeviceConnectivityAction>();
            container.RegisterInstance<INotificationExecution<PrintJobStatusChangedAction>>(receiver);
            container.RegisterInstance<IMethodExecution<CheckDeviceConnectivityAction>>(receiver);

            var registration = new IoTHubRegistration { ClientId = clientId, ClientKey = key, NotificationHostname = _cloud.HostName };
            // Without a callback from the test, the subscriber re-registers through RegisterAsync.
            var subscriber = new IoTHubClientSubscriber(registration, registerClient ?? RegisterAsync, container, NullLoggerFactory.Instance);
            // RunContinuationsAsynchronously keeps the rest of this method from running inline on
            // the subscriber's callback.
            var listening = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // The listening task is discarded; listening ends when the test disposes the
            // subscriber.
            _ = subscriber.StartListeningAsync(() => listening.TrySetResult(), CancellationToken.None);
            // Long enough for a second try after the loop's five-second wait.
            await listening.Task.WaitAsync(Wait * 3);
            return subscriber;
        }

        [Fact]
        public async Task PublishedStatusChangeIsExecutedUnlessExpired()
        {
            var clientId = NewId();
            var key = await _registry.AddOrGetClientRegistration(clientId);
            var expired = PrintJobStatusChangedAction.CreatePayload("job-old", "tenant-1", 1);
            // A 100 ms lifetime, sent before any subscriber exists, so the message has expired by
            // the time one connects.
            expired.TimeToLive = TimeSpan.FromMilliseconds(100);
            await _publisher.SendNotificationAsync(clientId, expired, CancellationToken.None);
            // 300 ms is three times the lifetime, so the notification is certainly stale at
            // connect.
            await Task.Delay(300);

            var receiver = new Receiver();
            using var subscriber = await ListenAsync(receiver, clientId, key);
            await _publisher.SendNotificationAsync(clientId, PrintJobStatusChangedAction.CreatePayload("job-2", "job-1", "tenant-1", 3), CancellationToken.None);

            // The first action read must be job-2; reading job-old here would mean the expired
            // message was executed.
            var action = await receiver.Executed.Reader.ReadAsync().AsTask().WaitAsync(Wait);
            // The action's Topic is the client id the notification was sent to.
            Assert.Equal((clientId, "job-2", "job-1", "tenant-1", 3), (action.Topic, action.PrintJobId, action.OriginalJobId, action.TenantId, action.NewStatus));
        }

        [Fact]
        public async Task DirectMethodReturnsTheActionResultOrItsError()
        {
            var clientId = NewId();
            // The result object is serialized as JSON, so this returns
            // {"TenantId":"tenant-1","Count":2} for the two printers below.
            var receiver = new Receiver { Method = action => new MethodActionResult(200, new { action.TenantId, Count = action.DeviceIds.Count() }) };
            using var subscriber = await ListenAsync(receiver, clientId, await _registry.AddOrGetClientRegistration(clientId));
            var directMethod = new IoTHubDirectMethod(_cloud.Config);
            var payload = CheckDeviceConnectivityAction.CreatePayload(new[] { "printer-1", "printer-2" }, "tenant-1");

            // Two-second response timeout; the next call uses the overload without one.
            var result = await directMethod.CallMethod(clientId, payload, TimeSpan.FromSeconds(2), CancellationToken.None);
            Assert.Equal((200, "{\"TenantId\":\"tenant-1\",\"Count\":2}"), (result.Status, result.GetPayloadAsJson()));

            receiver.Method = action => throw new InvalidOperationException("printer offline");
            var failed = await directMethod.CallMethod(clientId, payload, CancellationToken.None);
            // The exception thrown by Method becomes status 400 with a JSON message.
            Assert.Equal((400, "{\"message\":\"printer offline\"}"), (failed.Status, failed.GetPayloadAsJson()));

            // A call whose payload the subscriber cannot read is answered by its no-op action.
            var unreadable = new CloudToDeviceMethod("Unknown");
            unreadable.SetPayloadJson("null");
            // Called directly through ServiceClient, which takes any method name and payload,
            // unlike IoTHubDirectMethod, which builds them from an action payload.
            var noOp = await ServiceClient.CreateFromConnectionString(_cloud.Config.NotificationConnectionString).InvokeDeviceMethodAsync(clientId, unreadable, CancellationToken.None);
            Assert.Equal((400, "{\"message\":\"Payload is not NotificationPayload\"}"), (noOp.Status, noOp.GetPayloadAsJson()));
        }

        [Fact]
        public async Task RegistryKeepsTheKeyAndListsConnectedClientsUntilTheConditionHolds()
        {
            // idle gets a registration but never listens, so it is never connected.
            var (first, second, idle) = (NewId(), NewId(), NewId());
            var key = await _registry.AddOrGetClientRegistration(first);
            // A second registration of the same id returns the first key rather than a new one.
            Assert.Equal(key, await _registry.AddOrGetClientRegistration(first));
            await _registry.AddOrGetClientRegistration(idle);
            using var firstSubscriber = await ListenAsync(new Receiver(), first, key);
            using var secondSubscriber = await ListenAsync(new Receiver(), second, await _registry.AddOrGetClientRegistration(second));

            // "unknown" was never registered; results keep the input order and drop idle and
            // unknown.
            var ids = new[] { first, idle, "unknown", second };
            // The condition never holds, so every connected id is returned.
            Assert.Equal(new[] { first, second }, await _registry.GetConnectedClients(ids, found => false));
            // found.Any() holds once first is found, so listing stops there and second is left
            // out.
            Assert.Equal(new[] { first }, await _registry.GetConnectedClients(ids, found => found.Any()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task SubscriberWithWrongKeyOrUnknownDeviceRegistersAgainAndReceives(bool registered)
        {
            var clientId = NewId();
            if (registered)
            {
                await _registry.AddOrGetClientRegistration(clientId);
            }

            var registrations = 0;
            var receiver = new Receiver();
            using var subscriber = await ListenAsync(receiver, clientId, RandomKey(), (id, token) =>
            {
                // Counts re-registrations; the assertion below expects exactly one before the
                // notification arrives.
                registrations++;
                return RegisterAsync(id, token);
            });
            await _publisher.SendNotificationAsync(clientId, PrintJobStatusChangedAction.CreatePayload("job-1", "tenant-1", 2), CancellationToken.None);

            var action = await receiver.Executed.Reader.ReadAsync().AsTask().WaitAsync(Wait);
            Assert.Equal(("job-1", 2, 1), (action.PrintJobId, action.NewStatus, registrations));
        }

        [Fact]
        public async Task SubscriberWithWrongKeyGoesOnListeningWhenRegisteringAgainFailsOnce()
        {
            var clientId = NewId();
            await _registry.AddOrGetClientRegistration(clientId);
            var registrations = 0;
            var receiver = new Receiver();
            using var subscriber = await ListenAsync(receiver, clientId, RandomKey(), (id, token) =>
                ++registrations == 1 ? throw new HttpRequestException("registry unreachable") : RegisterAsync(id, token));
            await _publisher.SendNotificationAsync(clientId, PrintJobStatusChangedAction.CreatePayload("job-1", "tenant-1", 2), CancellationToken.None);

            var action = await receiver.Executed.Reader.ReadAsync().AsTask().WaitAsync(Wait);
            Assert.Equal(("job-1", 2), (action.PrintJobId, registrations));
        }
    }
}
