/*
 * A notification that carries no data of its own beyond Topic and MessageId. SetProperties reads
 * nothing from the payload, and ExecuteAsync simply passes the action to the injected handler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class RedundancyPrintAction : INotificationAction
    {
        private readonly INotificationExecution<RedundancyPrintAction> _actionExecution;
        
        public string Topic { get; set; }

        public string MessageId { get; set; }

        public RedundancyPrintAction(INotificationExecution<RedundancyPrintAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        /// <summary>
        /// Left empty because the action has no properties that come from the payload.
        /// </summary>
        public void SetProperties(MessagePayload payload)
        {
        }

        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            await _actionExecution.NotificationExecuteAsync(this, cancellationToken);
        }
    }
}
