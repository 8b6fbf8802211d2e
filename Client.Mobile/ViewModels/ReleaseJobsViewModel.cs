/*
 * Lists one device's jobs and releases the selected ones there, on top of JobsViewModel's list,
 * selection and authenticated web client. Selecting or deselecting a job re-raises
 * PrintButtonColor, whose value comes from OnlyReadySelected. Releasing deselects the jobs and
 * marks them printing before the request is posted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Authentication;
using Client.Mobile.Models;
using Talmevio.Contracts;
using Xamarin.Forms;

namespace Client.Mobile.ViewModels
{
    /// <summary>
    /// The jobs of one device, released there, and the creation of new jobs for a printer.
    /// </summary>
    public class ReleaseJobsViewModel : JobsViewModel, IReleaseJobsViewModel
    {
        private string _deviceName;

        public ReleaseJobsViewModel(
            ITokenAccessor<UserTokenAccessor> userTokenAccessor,
            IMessageHandlerFactory<UniqueJob> factory,
            IActiveTenantAccessor activeTenantAccessor) : base(userTokenAccessor, factory, activeTenantAccessor)
        {
        }

        /// <summary>
        /// Replaces the base class's status set: from ready through printing to the final Printed
        /// and Failed states.
        /// </summary>
        protected override HashSet<DisplayPrintJobStatus> EligibleStatuses { get; } = new HashSet<DisplayPrintJobStatus> {
            DisplayPrintJobStatus.PrintReady,
            DisplayPrintJobStatus.KeptReady,
            DisplayPrintJobStatus.EstablishConnection,
            DisplayPrintJobStatus.Printing,
            DisplayPrintJobStatus.AttentionRequired,
            DisplayPrintJobStatus.Printed,
            DisplayPrintJobStatus.Failed
        };

        public UniqueDevice Device { get; set; }

        public string DeviceName
        {
            get => _deviceName;
            set => SetProperty(ref _deviceName, value);
        }

        /// <summary>
        /// True while something is selected and every selected job is ready for release.
        /// </summary>
        public bool OnlyReadySelected =>
            Items.Any(j => j.Selected) &&
            Items.Where(j => j.Selected).All(j => j.JobStatus == DisplayPrintJobStatus.PrintReady || j.JobStatus == DisplayPrintJobStatus.KeptReady);

        /// <summary>
        /// OnlyReadySelected raises no change of its own, so Select and DeSelect announce this
        /// colour whenever the selection changes.
        /// </summary>
        public Color PrintButtonColor => OnlyReadySelected ? Ui.ColorWhite : Ui.ColorGray;

        protected override void Select(UniqueJob job)
        {
            base.Select(job);
            OnPropertyChanged(nameof(PrintButtonColor));
        }

        protected override void DeSelect(UniqueJob job)
        {
            base.DeSelect(job);
            OnPropertyChanged(nameof(PrintButtonColor));
        }

        /// <summary>
        /// Posts an anonymous body, so its property names are the JSON field names; TResponse is
        /// the shape the caller expects back, such as PrintDocumentResponse.
        /// </summary>
        public async Task<TResponse> CreatePrintJobAsync<TResponse>(string printerId, string jobName, string mimeType)
        {
            return await AuthWebClient.PostAsync<TResponse>("printjob/create",
                new { PrinterId = printerId, JobName = jobName, MimeType = mimeType }, CancellationToken.None);
        }

        /// <summary>
        /// Releases the selected jobs at the device; their rows show printing until the cloud
        /// reports a final status.
        /// </summary>
        public async Task ReleaseJobsAsync(bool keep, string deviceId)
        {
            // ToList fixes the set before the loop deselects the jobs, so the ids posted below are
            // the jobs selected when the call began.
            var jobs = Items.Where(j => j.Selected).ToList();
            foreach (var job in jobs)
            {
                DeSelect(job);
                job.IsPrinting = true;
            }

            // CancellationToken.None, so the release cannot be cancelled once posted; the ids sent
            // are each job's UniqueId.
            await AuthWebClient.PostAsync("printjob/release",
                new { DeviceId = deviceId, PrintJobIds = jobs.Select(j => j.UniqueId).ToArray(), Keep = keep }, CancellationToken.None);
        }
    }
}
