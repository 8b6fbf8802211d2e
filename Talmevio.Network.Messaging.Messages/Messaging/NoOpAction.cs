using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging
{
    /// <summary>
    /// Stands for a payload that could not be read: it does nothing, and as a method it answers 400
    /// with its Message.
    /// </summary>
    public class NoOpAction : INotificationAction, IMethodAction
    {
        public string Topic { get; set; }

        public string MessageId { get; set; }

        public string Message { get; set; }

        public void SetProperties(MessagePayload payload)
        {
        }

        Task INotificationAction.ExecuteAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        Task<MethodActionResult> IMethodAction.ExecuteAsync(CancellationToken cancellationToken)
            => Task.FromResult(new MethodActionResult(400, new { message = Message }));
    }
}
