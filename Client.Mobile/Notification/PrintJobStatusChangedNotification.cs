/*
 * Rebroadcasts a print job status change from the cloud through MessagingCenter as a
 * StatusUpdatedMessage, copying the job ids and converting the status by its numeric value into
 * DisplayPrintJobStatus.
 */
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Messages;
using Talmevio.Contracts;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.Messages;
using Xamarin.Forms;

namespace Client.Mobile.Notification
{
    /// <summary>
    /// Hands a status change from the cloud to the open pages as a StatusUpdatedMessage.
    /// </summary>
    public class PrintJobStatusChangedNotification : INotificationExecution<PrintJobStatusChangedAction>
    {
        public Task NotificationExecuteAsync(PrintJobStatusChangedAction action, CancellationToken cancellationToken)
        {
            // The message object is passed as the sender, so subscribers must subscribe with
            // StatusUpdatedMessage as the sender type and the name "StatusUpdatedMessage", or they
            // will not receive it.
            MessagingCenter.Send(new StatusUpdatedMessage
            {
                PrintJobId = action.PrintJobId,
                OriginalJobId = action.OriginalJobId,
                NewStatus = (DisplayPrintJobStatus)action.NewStatus
            }, nameof(StatusUpdatedMessage));
            return Task.CompletedTask;
        }
    }
}
