/*
 * Runs status update handling until it finishes or is cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Client.Mobile
{
    public interface IHandleStatusUpdateTask
    {
        Task RunHandleStatusUpdate(CancellationToken token);
    }
}
