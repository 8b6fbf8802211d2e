/*
 * Signals that the printing service has started, as a notification that also carries a coded
 * message. ExecuteAsync first awaits the injected handler and then awaits the base
 * NotificationMessageAction, which receives the translator and presenter. CreatePayload stores the
 * message code and its arguments under the names of the MessageCode and MessageArguments members.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
    public class PrintingServiceStartedAction : NotificationMessageAction
    {
        private readonly INotificationExecution<PrintingServiceStartedAction> _actionExecution;

        public PrintingServiceStartedAction(
            INotificationExecution<PrintingServiceStartedAction> actionExecution,
            IMessageTranslator messageTranslator,
            IMessagePresenter messagePresenter)
            : base(messageTranslator, messagePresenter)
        {
            _actionExecution = actionExecution;
        }

        public override async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // The handler runs before the base step, so if the handler throws, the base step never
            // runs.
            await _actionExecution.NotificationExecuteAsync(this, cancellationToken);

            await base.ExecuteAsync(cancellationToken);
        }

        public static NotificationPayload CreatePayload(string messageCode, params string[] messageArguments)
        {
            var payload = new NotificationPayload(typeof(PrintingServiceStartedAction));

            payload.AddProperty(nameof(MessageCode), messageCode);
            payload.AddProperty(nameof(MessageArguments), messageArguments);

            return payload;
        }
    }
}
