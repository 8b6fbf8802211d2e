/*
 * A notification that requests a driver upload for one tenant. CreatePayload stores the tenant id,
 * and SetProperties reads it back under the same key. ExecuteAsync then hands the filled action to
 * the injected handler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class RequestDriverUploadAction : INotificationAction
    {
        private readonly INotificationExecution<RequestDriverUploadAction> _actionExecution;

        public RequestDriverUploadAction(INotificationExecution<RequestDriverUploadAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }
        public string TenantId { get; set; }

        public async Task ExecuteAsync(CancellationToken cancellationToken)
            => await _actionExecution.NotificationExecuteAsync(this, cancellationToken);

        public void SetProperties(MessagePayload payload)
        {
            // TenantId is the only value read, so besides Topic and MessageId it is the only data
            // that reaches the handler.
            TenantId = payload.GetValue<string>(nameof(TenantId));
        }

        public static NotificationPayload CreatePayload(string tenantId)
        {
            var actionPayload = new NotificationPayload(typeof(RequestDriverUploadAction));

            actionPayload.AddProperty(nameof(TenantId), tenantId);

            return actionPayload;
        }
    }
}
