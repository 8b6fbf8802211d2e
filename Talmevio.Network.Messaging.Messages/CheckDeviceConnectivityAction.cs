/*
 * Asks, as a method call that returns a result, about the connectivity of a set of devices in one
 * tenant. The device list travels as a single payload property that holds the whole sequence.
 * SetProperties reads it back under the same key, and ExecuteAsync then passes the filled action
 * to the injected handler and returns its MethodActionResult.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class CheckDeviceConnectivityAction : IMethodAction
    {
        private readonly IMethodExecution<CheckDeviceConnectivityAction> _actionExecution;

        public CheckDeviceConnectivityAction(IMethodExecution<CheckDeviceConnectivityAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public IEnumerable<string> DeviceIds { get; set; }
        public string TenantId { get; set; }

        public void SetProperties(MessagePayload payload)
        {
            DeviceIds = payload.GetValue<IEnumerable<string>>(nameof(DeviceIds));
            TenantId = payload.GetValue<string>(nameof(TenantId));
        }

        public async Task<MethodActionResult> ExecuteAsync(CancellationToken cancellationToken)
            => await _actionExecution.MethodExecuteAsync(this, cancellationToken);

        public static MethodPayload CreatePayload(
            IEnumerable<string> deviceIds,
            string tenantId)
        {
            var actionPayload = new MethodPayload(typeof(CheckDeviceConnectivityAction));

            // Both keys equal the property names that SetProperties reads, so this method and
            // SetProperties must change together.
            actionPayload.AddProperty(nameof(DeviceIds), deviceIds);
            actionPayload.AddProperty(nameof(TenantId), tenantId);

            return actionPayload;
        }
    }
}
