using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Abstractions;
using Client.Mobile.Resources;
using Talmevio.Network.Messaging;
using Xamarin.Forms;

namespace Client.Mobile.Notification
{
    /// <summary>
    /// Turns a message from the cloud into text and shows it as a toast.
    /// </summary>
    public class PingFromCloudNotification : IMessagePresenter, IMessageTranslator
    {
        /// <summary>
        /// The code names a string resource; the arguments fill its placeholders.
        /// </summary>
        public string Translate(string messageCode, string[] messageArguments)
        {
            var text = StringResources.ResourceManager.GetString(messageCode);
            return messageArguments == null || messageArguments.Length == 0 ? text : string.Format(text, messageArguments);
        }

        public Task PresentAsync(string message, CancellationToken cancellationToken)
        {
            DependencyService.Get<IMessage>().LongAlert(message);
            return Task.CompletedTask;
        }
    }
}
