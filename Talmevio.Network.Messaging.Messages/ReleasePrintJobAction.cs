/*
 * Asks, as a method call with a result, for a print job to be released to a device, together with
 * byte arrays for a symmetric key and an initialization vector. CreatePayload writes six
 * properties under their nameof keys, and SetProperties reads the same six back. ExecuteAsync then
 * returns the injected handler's MethodActionResult. The file also declares PrintingReleaseResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class ReleasePrintJobAction : IMethodAction
    {
        private readonly IMethodExecution<ReleasePrintJobAction> _actionExecution;

        public ReleasePrintJobAction(IMethodExecution<ReleasePrintJobAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string DeviceId { get; set; }

        public string PrintJobId { get; set; }

        public string OriginalPrintJobId { get; set; }

        public string TenantId { get; set; }

        /// <summary>
        /// The key and the vector are held and passed on as plain byte arrays, with no encoding or
        /// length check here.
        /// </summary>
        public byte[] SymmetricKey { get; set; }

        public byte[] InitializationVector { get; set; }

        public async Task<MethodActionResult> ExecuteAsync(CancellationToken cancellationToken)
            => await _actionExecution.MethodExecuteAsync(this, cancellationToken);

        public void SetProperties(MessagePayload payload)
        {
            DeviceId = payload.GetValue<string>(nameof(DeviceId));
            PrintJobId = payload.GetValue<string>(nameof(PrintJobId));
            OriginalPrintJobId = payload.GetValue<string>(nameof(OriginalPrintJobId));
            TenantId = payload.GetValue<string>(nameof(TenantId));
            SymmetricKey = payload.GetValue<byte[]>(nameof(SymmetricKey));
            InitializationVector = payload.GetValue<byte[]>(nameof(InitializationVector));
        }

        public static MethodPayload CreatePayload(
            string deviceId,
            string printJobId,
            string originalPrintJobId,
            string tenantId,
            byte[] symmetricKey,
            byte[] initializationVector)
        {
            var actionPayload = new MethodPayload(typeof(ReleasePrintJobAction));

            actionPayload.AddProperty(nameof(DeviceId), deviceId);
            actionPayload.AddProperty(nameof(PrintJobId), printJobId);
            // PrintJobId and OriginalPrintJobId sit next to each other as plain strings in the
            // parameter list, so callers must keep them in the right order.
            actionPayload.AddProperty(nameof(OriginalPrintJobId), originalPrintJobId);
            actionPayload.AddProperty(nameof(TenantId), tenantId);
            actionPayload.AddProperty(nameof(SymmetricKey), symmetricKey);
            actionPayload.AddProperty(nameof(InitializationVector), initializationVector);

            return actionPayload;
        }
    }

    /// <summary>
    /// No explicit values are given, so the members count up from Releasing at 0 to PrintingFailed
    /// at 6, and inserting a member shifts every later number.
    /// </summary>
    public enum PrintingReleaseResult
    {
        Releasing,
        Released,
        JobExpired,
        JobNotFound,
        UnexpectedError,
        ClientNotFound,
        PrintingFailed
    }
}
