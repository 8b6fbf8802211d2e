/*
 * Carries a request to abort one print job for a tenant, sent as a notification that returns no
 * result. The sender builds the message with CreatePayload. On receipt, SetProperties fills the
 * instance from the same property names, and ExecuteAsync then passes the whole action to the
 * injected execution handler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class AbortPrintJobAction : INotificationAction
    {
        private readonly INotificationExecution<AbortPrintJobAction> _actionExecution;

        public AbortPrintJobAction(INotificationExecution<AbortPrintJobAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string PrintJobId { get; set; }

        public string TenantId { get; set; }

        public void SetProperties(MessagePayload payload)
        {
            // The key is the property name itself, which matches what CreatePayload writes, so
            // renaming PrintJobId changes the key on both sides at once.
            PrintJobId = payload.GetValue<string>(nameof(PrintJobId));
            TenantId = payload.GetValue<string>(nameof(TenantId));
        }

        public Task ExecuteAsync(CancellationToken cancellationToken)
            => _actionExecution.NotificationExecuteAsync(this, cancellationToken);

        public static NotificationPayload CreatePayload(
            string printJobId,
            string tenantId)
        {
            var actionPayload = new NotificationPayload(typeof(AbortPrintJobAction));

            actionPayload.AddProperty(nameof(PrintJobId), printJobId);
            actionPayload.AddProperty(nameof(TenantId), tenantId);

            return actionPayload;
        }
    }
}
