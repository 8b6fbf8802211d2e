/*
 * Asks for a tenant's print job to be acquired as a method call, which yields a MethodActionResult
 * instead of returning nothing as a notification does. CreatePayload on the sending side and
 * SetProperties on the receiving side use the same nameof keys. Once SetProperties has filled the
 * instance, ExecuteAsync hands it to the injected method-execution handler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class AcquirePrintJobAction : IMethodAction
    {
        private readonly IMethodExecution<AcquirePrintJobAction> _actionExecution;

        public AcquirePrintJobAction(IMethodExecution<AcquirePrintJobAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string PrintJobId { get; set; }
        public string TenantId { get; set; }

        public void SetProperties(MessagePayload payload)
        {
            PrintJobId = payload.GetValue<string>(nameof(PrintJobId));
            TenantId = payload.GetValue<string>(nameof(TenantId));
        }

        /// <summary>
        /// Awaits the handler and returns its result unchanged.
        /// </summary>
        public async Task<MethodActionResult> ExecuteAsync(CancellationToken cancellationToken)
            => await _actionExecution.MethodExecuteAsync(this, cancellationToken);

        public static MethodPayload CreatePayload(
            string printJobId,
            string tenantId)
        {
            var actionPayload = new MethodPayload(typeof(AcquirePrintJobAction));

            actionPayload.AddProperty(nameof(PrintJobId), printJobId);
            actionPayload.AddProperty(nameof(TenantId), tenantId);

            return actionPayload;
        }
    }
}
