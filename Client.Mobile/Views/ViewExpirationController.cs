/*
 * Shows an alert once a timeout has passed and then runs the caller's action, unless Cancel comes
 * while the delay is still pending. Start makes a new token source and a cold task, then starts
 * that task to run the delay and the dialog on a background task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Client.Mobile.Views
{
    public class ViewExpirationController
    {
        private Task _timeoutTask;
        private CancellationTokenSource _cts;
        private readonly AlertConfig _alertConfig;

        public ViewExpirationController(AlertConfig alertConfig)
        {
            _alertConfig = alertConfig;
        }

        public void Start(TimeSpan timeout, Action postDialogAction)
        {
            _cts = new CancellationTokenSource();
            _timeoutTask = CreateTimeoutTask(timeout, postDialogAction, _cts.Token);
            _timeoutTask.Start();
        }

        /// <summary>
        /// Only the delay observes the token, so once the alert has been requested, cancelling no
        /// longer stops it or the action.
        /// </summary>
        public void Cancel()
        {
            if (_timeoutTask != null && !_timeoutTask.IsCompleted)
            {
                _cts.Cancel();
            }
        }

        private Task CreateTimeoutTask(TimeSpan timeout, Action postDialogAction, CancellationToken cancellationToken)
        {
            return new Task(() => ShowDialogOnTimeout(timeout, postDialogAction, cancellationToken).Wait(), cancellationToken);
        }

        private async Task ShowDialogOnTimeout(TimeSpan timeout, Action postDialogAction, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation makes this throw OperationCanceledException; the catch absorbs it,
                // so neither the alert nor the action runs.
                await Task.Delay(timeout, cancellationToken);
                await UserDialogs.Instance.AlertAsync(_alertConfig);
                postDialogAction();
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
