/*
 * A notification with no payload data. SetProperties ignores the payload, and ExecuteAsync
 * forwards the action to the injected handler, which is held in a field named for the request
 * rather than for the execution.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.Messages
{
	public class RequestAuthenticationAction : INotificationAction
	{
		private readonly INotificationExecution<RequestAuthenticationAction> _authenticationRequest;

		public RequestAuthenticationAction(INotificationExecution<RequestAuthenticationAction> authenticationRequest)
		{
			_authenticationRequest = authenticationRequest;
		}

		public string Topic { get; set; }

		public string MessageId { get; set; }

		public async Task ExecuteAsync(CancellationToken cancellationToken)
			=> await _authenticationRequest.NotificationExecuteAsync(this, cancellationToken);

		public void SetProperties(MessagePayload payload)
		{
		}
	}
}
