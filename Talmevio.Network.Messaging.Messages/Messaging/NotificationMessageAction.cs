using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging
{
    /// <summary>
    /// Turns a message code and its arguments into text for the receiving side.
    /// </summary>
    public interface IMessageTranslator
    {
        string Translate(string messageCode, string[] messageArguments);
    }

    /// <summary>
    /// Shows a message's text to the user of the receiving side.
    /// </summary>
    public interface IMessagePresenter
    {
        Task PresentAsync(string message, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Notification that carries a message code and its arguments; executing it translates them and
    /// presents the text.
    /// </summary>
    public class NotificationMessageAction : INotificationAction
    {
        private readonly IMessageTranslator _messageTranslator;
        private readonly IMessagePresenter _messagePresenter;

        public NotificationMessageAction(IMessageTranslator messageTranslator, IMessagePresenter messagePresenter)
        {
            _messageTranslator = messageTranslator;
            _messagePresenter = messagePresenter;
        }

        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string MessageCode { get; set; }

        public string[] MessageArguments { get; set; }

        public void SetProperties(MessagePayload payload)
        {
            MessageCode = payload.GetValue<string>(nameof(MessageCode));
            MessageArguments = payload.GetValue<string[]>(nameof(MessageArguments));
        }

        public virtual Task ExecuteAsync(CancellationToken cancellationToken)
            => _messagePresenter.PresentAsync(_messageTranslator.Translate(MessageCode, MessageArguments), cancellationToken);
    }
}
