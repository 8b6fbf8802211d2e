/*
 * A notification that asks the application to exit and carries one Environment string.
 * CreatePayload stores the string and SetProperties reads it back under the same key, after which
 * ExecuteAsync passes the action to the injected handler.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class RequestApplicationExitAction : INotificationAction
    {
        private readonly INotificationExecution<RequestApplicationExitAction> _actionExecution;

        public RequestApplicationExitAction(INotificationExecution<RequestApplicationExitAction> actionExecution)
        {
            _actionExecution = actionExecution;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        /// <summary>
        /// Set only from the payload key of the same name, and nothing here gives its values any
        /// meaning.
        /// </summary>
        public string Environment { get; set; }

        public async Task ExecuteAsync(CancellationToken cancellationToken)
            => await _actionExecution.NotificationExecuteAsync(this, cancellationToken);

        public void SetProperties(MessagePayload payload)
            => Environment = payload.GetValue<string>(nameof(Environment));

        public static NotificationPayload CreatePayload(string environment)
        {
            var payload = new NotificationPayload(typeof(RequestApplicationExitAction));

            payload.AddProperty(nameof(Environment), environment);

            return payload;
        }
    }
}
