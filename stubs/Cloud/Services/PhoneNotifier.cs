// Stand-in for the print service's cloud: the phones registered for notifications, and what it
// pushes to them through its IoT hub with the project's own registry and publisher.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cloud.Data;
using Microsoft.Extensions.Logging;
using Talmevio.Contracts;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.IoTHub;
using Talmevio.Network.Messaging.Messages;

namespace Cloud.Services
{
    /// <summary>
    /// Keeps mobile id → user. The hub's registry and publisher are made on first use, once the
    /// cloud is bound and its hub's connection string known (see UseHub).
    /// </summary>
    public sealed class PhoneNotifier
    {
        private readonly ConcurrentDictionary<string, string> _phones = new ConcurrentDictionary<string, string>();
        private readonly ILogger<PhoneNotifier> _logger;
        private Lazy<IoTHubRegistry> _registry;
        private Lazy<IoTHubPublisher> _publisher;

        public PhoneNotifier(ILogger<PhoneNotifier> logger)
        {
            _logger = logger;
        }

        public void UseHub(Func<string> connectionString)
        {
            _registry = new Lazy<IoTHubRegistry>(() => new IoTHubRegistry(Config(connectionString)));
            _publisher = new Lazy<IoTHubPublisher>(() => new IoTHubPublisher(Config(connectionString)));
        }

        /// <summary>
        /// The phone's key in the hub (registered there on first call).
        /// </summary>
        public Task<string> RegisterAsync(string mobileId, CloudUser user)
        {
            _phones[mobileId] = user.Upn;
            return _registry.Value.AddOrGetClientRegistration(mobileId);
        }

        public bool IsRegisteredFor(string mobileId, CloudUser user) => _phones.TryGetValue(mobileId, out var upn) && upn == user.Upn;

        public Task HelloAsync(string mobileId, CloudUser user, CancellationToken cancellationToken)
        {
            var payload = new NotificationPayload(typeof(NotificationMessageAction));
            payload.AddProperty(nameof(NotificationMessageAction.MessageCode), "NotificationHelloClientMessage");
            payload.AddProperty(nameof(NotificationMessageAction.MessageArguments), new[] { user.DisplayName });
            return _publisher.Value.SendNotificationAsync(mobileId, payload, cancellationToken);
        }

        /// <summary>
        /// Tells every phone of the job's user its status (with the original's id for a kept copy).
        /// A phone that cannot be reached is logged and skipped.
        /// </summary>
        public async Task PushStatusAsync(CloudUser user, PrintJobData job, DisplayPrintJobStatus status)
        {
            var payload = job.OriginalId == null
                ? PrintJobStatusChangedAction.CreatePayload(job.Id, job.TenantId, (int)status)
                : PrintJobStatusChangedAction.CreatePayload(job.Id, job.OriginalId, job.TenantId, (int)status);
            foreach (var mobileId in _phones.Where(phone => phone.Value == user.Upn).Select(phone => phone.Key))
            {
                try
                {
                    await _publisher.Value.SendNotificationAsync(mobileId, payload, CancellationToken.None);
                }
                catch (Exception exception)
                {
                    _logger.LogWarning(exception, "Status {Status} of job {JobId} did not reach phone {MobileId}", status, job.Id, mobileId);
                }
            }
        }

        private static AzureIoTHubConfig Config(Func<string> connectionString)
            => new AzureIoTHubConfig { NotificationConnectionString = connectionString() };
    }
}
