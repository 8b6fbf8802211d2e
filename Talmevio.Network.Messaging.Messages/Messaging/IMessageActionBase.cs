using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging
{
    /// <summary>
    /// An action rebuilt from a payload: the receiver sets its Topic and MessageId, then its values.
    /// </summary>
    public interface IMessageActionBase
    {
        string Topic { get; set; }

        string MessageId { get; set; }

        void SetProperties(MessagePayload payload);
    }

    /// <summary>
    /// An action sent one way, as a cloud-to-device message.
    /// </summary>
    public interface INotificationAction : IMessageActionBase
    {
        Task ExecuteAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// An action called as a direct method, whose result goes back to the caller.
    /// </summary>
    public interface IMethodAction : IMessageActionBase
    {
        Task<MethodActionResult> ExecuteAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// What the receiving side does with a notification action of type T.
    /// </summary>
    public interface INotificationExecution<in T> where T : INotificationAction
    {
        Task NotificationExecuteAsync(T action, CancellationToken cancellationToken);
    }

    /// <summary>
    /// What the receiving side does with a method action of type T.
    /// </summary>
    public interface IMethodExecution<in T> where T : IMethodAction
    {
        Task<MethodActionResult> MethodExecuteAsync(T action, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Sends notification payloads to a topic, the id of the receiving client.
    /// </summary>
    public interface INotificationPublisher
    {
        void EnqueueNotification(string topic, NotificationPayload payload);

        Task SendNotificationAsync(string topic, NotificationPayload payload, CancellationToken cancellationToken);
    }
}
