/*
 * Announces that a print job's status changed, as a notification with no result. Both
 * CreatePayload overloads set a one-minute time to live, and only the second one adds
 * OriginalJobId. SetProperties reads all four keys, OriginalJobId included, whichever overload
 * built the payload. ExecuteAsync then hands the filled action to the injected handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class PrintJobStatusChangedAction : INotificationAction
    {
        private readonly INotificationExecution<PrintJobStatusChangedAction> _actionExecution;

        public PrintJobStatusChangedAction(INotificationExecution<PrintJobStatusChangedAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string PrintJobId { get; set; }

        public string OriginalJobId { get; set; }

        public string TenantId { get; set; }

        /// <summary>
        /// The status travels as a plain int, and nothing here gives its values a meaning.
        /// </summary>
        public int NewStatus { get; set; }

        public void SetProperties(MessagePayload payload)
        {
            PrintJobId = payload.GetValue<string>(nameof(PrintJobId));
            OriginalJobId = payload.GetValue<string>(nameof(OriginalJobId));
            TenantId = payload.GetValue<string>(nameof(TenantId));
            // Read as an int to match the int that both CreatePayload overloads store.
            NewStatus = payload.GetValue<int>(nameof(NewStatus));
        }

        public Task ExecuteAsync(CancellationToken cancellationToken)
            => _actionExecution.NotificationExecuteAsync(this, cancellationToken);

        public static NotificationPayload CreatePayload(
            string printJobId,
            string tenantId,
            int newStatus)
        {
            var actionPayload = new NotificationPayload(typeof(PrintJobStatusChangedAction));

            actionPayload.AddProperty(nameof(PrintJobId), printJobId);
            actionPayload.AddProperty(nameof(TenantId), tenantId);
            actionPayload.AddProperty(nameof(NewStatus), newStatus);
            // Sets a TimeToLive of one minute on the payload, the same value that the
            // four-argument overload sets.
            actionPayload.TimeToLive = TimeSpan.FromMinutes(1);

            return actionPayload;
        }

        /// <summary>
        /// Sends the same message as the three-argument overload plus an OriginalJobId property.
        /// The parameter order is printJobId, originalJobId, tenantId, newStatus, so a call that
        /// swaps two of the three strings still compiles and sends the wrong ids.
        /// </summary>
        public static NotificationPayload CreatePayload(
            string printJobId,
            string originalJobId,
            string tenantId,
            int newStatus)
        {
            var actionPayload = new NotificationPayload(typeof(PrintJobStatusChangedAction));

            actionPayload.AddProperty(nameof(PrintJobId), printJobId);
            actionPayload.AddProperty(nameof(OriginalJobId), originalJobId);
            actionPayload.AddProperty(nameof(TenantId), tenantId);
            actionPayload.AddProperty(nameof(NewStatus), newStatus);
            actionPayload.TimeToLive = TimeSpan.FromMinutes(1);

            return actionPayload;
        }
    }
}
