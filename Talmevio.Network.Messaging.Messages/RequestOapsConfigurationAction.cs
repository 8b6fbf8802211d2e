/*
 * A notification that requests configuration for the given OapsId and printer name in a tenant,
 * with three flags for color, duplex and collate. CreatePayload writes six properties under nameof
 * keys and SetProperties reads the same six. ExecuteAsync then passes the filled action to the
 * injected handler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class RequestOapsConfigurationAction : INotificationAction
    {
        private readonly INotificationExecution<RequestOapsConfigurationAction> _actionExecution;

        public RequestOapsConfigurationAction(INotificationExecution<RequestOapsConfigurationAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string PrinterName { get; set; }
        public string OapsId { get; set; }
        public string TenantId { get; set; }

        public bool Color { get; set; }
        public bool Duplex { get; set; }
        public bool Collate { get; set; }

        public async Task ExecuteAsync(CancellationToken cancellationToken)
            => await _actionExecution.NotificationExecuteAsync(this, cancellationToken);

        public void SetProperties(MessagePayload payload)
        {
            PrinterName = payload.GetValue<string>(nameof(PrinterName));
            OapsId = payload.GetValue<string>(nameof(OapsId));
            TenantId = payload.GetValue<string>(nameof(TenantId));
            // Reads match by key rather than by position, so reading Collate before Duplex here
            // still agrees with the order in which CreatePayload wrote them.
            Color = payload.GetValue<bool>(nameof(Color));
            Collate = payload.GetValue<bool>(nameof(Collate));
            Duplex = payload.GetValue<bool>(nameof(Duplex));
        }

        /// <summary>
        /// The three flags are adjacent bools in the order color, duplex, collate, so a call that
        /// swaps two of them still compiles. oapsId also comes before printerName, which is the
        /// reverse of the order of the properties.
        /// </summary>
        public static NotificationPayload CreatePayload(string oapsId, string printerName, string tenantId, bool color, bool duplex, bool collate)
        {
            var actionPayload = new NotificationPayload(typeof(RequestOapsConfigurationAction));

            actionPayload.AddProperty(nameof(OapsId), oapsId);
            actionPayload.AddProperty(nameof(PrinterName), printerName);
            actionPayload.AddProperty(nameof(TenantId), tenantId);
            actionPayload.AddProperty(nameof(Color), color);
            actionPayload.AddProperty(nameof(Duplex), duplex);
            actionPayload.AddProperty(nameof(Collate), collate);

            return actionPayload;
        }
    }
}
