/*
 * Code-behind for a page that lists one device's print jobs and lets the user release,
 * release-and-keep or delete the selected ones. The constructor binds the view model, starts a
 * three-minute expiry that pops the page, and subscribes to status messages. OnAppearing then
 * loads the jobs from a path built from the device's UniqueId. Each status message is moved to the
 * main thread and either advances a job's status or adds or updates a kept copy under its original
 * job. Visible cells are reached through the ListView's TemplatedItems property, found by
 * reflection, so label fades happen only for cells that currently exist.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Client.Mobile.Messages;
using Client.Mobile.Models;
using Client.Mobile.ViewModels;
using Talmevio.Contracts;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;
using Client.Mobile.Ui;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseJobsPage
    {
        /// <summary>
        /// Also set as BindingContext in the constructor. ReleaseSelection and ReleaseKeepSelection
        /// cast it to ReleaseJobsViewModel, so they need that concrete type.
        /// </summary>
        private readonly IReleaseJobsViewModel _jobsViewModel;
        private readonly UniqueDevice _device;
        private readonly ViewExpirationController _expirationController;

        /// <summary>
        /// FadeTo lengths in milliseconds: 150 to hide a status label and 250 to show it, so one
        /// animated status change takes about 400 ms.
        /// </summary>
        private static uint _fadeOutTime = 150;
        private static uint _fadeInTime = 250;

        public ReleaseJobsPage(UniqueDevice device, IReleaseJobsViewModel jobsViewModel, ViewExpirationController expirationController)
        {
            _device = device;
            _expirationController = expirationController;

            InitializeComponent();
            BindingContext = _jobsViewModel = jobsViewModel;

            // After three minutes the callback pops this page. OnDisappearing calls Cancel on the
            // same controller.
            _expirationController.Start(TimeSpan.FromMinutes(3), () =>
            {
                ShowQrCodePage();
            });

            // The subscription is made once here, so messages are still handled while another page
            // covers this one. It ends only in OnParentSet.
            HandleReceivedMessages();
        }

        /// <summary>
        /// The device is assigned before the reload so the view model has it while items load.
        /// Because the method is async void, no caller awaits the reload.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _jobsViewModel.Device = _device;
            _jobsViewModel.DeviceName = _device.Name;
            // For example, UniqueId "abc" gives the path printjob/device/abc.
            await _jobsViewModel.ReLoadItemsAsync("printjob/device/" + _device.UniqueId);
        }
        
        private void ShowQrCodePage()
        {
            // The pop goes through the main thread because the expiry callback is not guaranteed
            // to run there. Only one page is popped, returning to whichever page pushed this one.
            Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
        }

        protected override void OnDisappearing()
        {
            // Stops the pending expiry so it does not pop a page that is no longer shown.
            _expirationController.Cancel();
            base.OnDisappearing();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A page taken off the navigation stack is not shown again, so it stops taking status
            // messages.
            if (Parent == null)
            {
                MessagingCenter.Unsubscribe<StatusUpdatedMessage>(this, "StatusUpdatedMessage");
            }
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_jobsViewModel != null)
            {
                // Matching is a case-insensitive substring test on JobName, done with ToLower.
                // Empty or whitespace-only text restores the full Items. The Where result is
                // deferred, so it reads Items each time the list enumerates it.
                ItemsListView.ItemsSource = !string.IsNullOrWhiteSpace(e.NewTextValue)
                    ? _jobsViewModel.Items.Where(i =>
                        i.JobName.ToLower().Contains(e.NewTextValue.ToLower()))
                    : _jobsViewModel.Items;
            }
        }

        private void SearchBtn_OnClicked(object sender, EventArgs e)
        {
            // Clicking the button toggles the search bar's visibility. Focus is taken only when
            // the bar is being shown.
            if (PendingJobsSearch.IsVisible)
            {
                PendingJobsSearch.IsVisible = false;
            }
            else
            {
                PendingJobsSearch.IsVisible = true;
                PendingJobsSearch.Focus();
            }
        }

        private void ToggleSelection(object sender, ItemTappedEventArgs e)
        {
            UniqueJob job = e.Item as UniqueJob;

            // Only PrintReady or KeptReady jobs can be selected. Taps on jobs in any other state
            // are ignored.
            if (job.JobStatus == DisplayPrintJobStatus.PrintReady ||
                job.JobStatus == DisplayPrintJobStatus.KeptReady)
            {
                _jobsViewModel.ToggleSelection(job);
            }
        }

        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            // If sender is not a ViewCell, a null view is passed on.
            _jobsViewModel.SetBackground((sender as ViewCell)?.View);
        }

        // PrintAndKeep cell background update on cell appearing
        // Set PrintAndKeep cell BackgroundColor to the background color of the job cell that holds it
        private void PrintAndKeep_Cell_OnAppearing(object sender, EventArgs e)
        {
            // Climbs from the kept-copy cell through the nested list to the job cell and finds its
            // StatusLabel. It then goes three parents up to that label's ViewCell and reads its
            // View's background, so the kept row takes its job row's color. It relies on the exact
            // nesting of the XAML templates.
            var backgroundColor = ((((sender as ViewCell)?.View.Parent as ViewCell).Parent.Parent.Parent.FindByName("StatusLabel") as Label).Parent.Parent.Parent as ViewCell).View.BackgroundColor;
            _jobsViewModel.SetBackground((sender as ViewCell)?.View, backgroundColor);
        }

        private async void ReleaseSelection(object sender, EventArgs e)
        {
            // The release runs only when OnlyReadySelected is true; otherwise the click does
            // nothing. The first argument of ReleaseJobsAsync is false here and true in
            // ReleaseKeepSelection.
            if ((_jobsViewModel as ReleaseJobsViewModel).OnlyReadySelected)
            {
                await _jobsViewModel.ReleaseJobsAsync(false, _device.UniqueId);
            }
        }
        private async void ReleaseKeepSelection(object sender, EventArgs e)
        {
            if ((_jobsViewModel as ReleaseJobsViewModel).OnlyReadySelected)
            {
                await _jobsViewModel.ReleaseJobsAsync(true, _device.UniqueId);
            }
        }
        private void DeleteSelection(object sender, EventArgs e)
        {
            _jobsViewModel.DeleteSelection();
        }

        private void HandleReceivedMessages()
        {
            // This key must match the one used by the sender and by the Unsubscribe in
            // OnParentSet.
            MessagingCenter.Subscribe<StatusUpdatedMessage>(this, "StatusUpdatedMessage", (message) =>
            {
                // The handler runs on the main thread because it changes view-model collections
                // and animates labels.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Update PrintAndKeep status when the original job name row is displayed in the Listview
                    if (IsPrintAndKeepJobStatusUpdate(message))
                    {

                        var originalJob = _jobsViewModel.Jobs.FirstOrDefault(j => j.Id.Equals(message.OriginalJobId));
                        if (originalJob != null)
                        {
                            await UpdatePrintAndKeepJob(originalJob, message.PrintJobId, message.NewStatus);
                        }
                    }
                    else // Job status update
                    {
                        // Update row status if the row is displayed
                        var job = _jobsViewModel.Jobs.FirstOrDefault(j => j.Id.Equals(message.PrintJobId));

                        if (job != null)
                        {
                            // Statuses only move forward. A message whose status is equal to or
                            // lower than the job's current status is dropped, for example an older
                            // update arriving after a newer one.
                            if (job.JobStatus < message.NewStatus)
                            {
                                // Enum values are compared by order, so any status ordered after
                                // AttentionRequired clears IsPrinting.
                                if (message.NewStatus > DisplayPrintJobStatus.AttentionRequired)
                                {
                                    job.IsPrinting = false;
                                }

                                // The job is unselected before its status changes. Its height and
                                // the waiting-jobs label are then refreshed for the new status.
                                _jobsViewModel.UnSelectJob(job);
                                await UpdateStatus(job, message.NewStatus);
                                job.UpdateHeight();
                                _jobsViewModel.UpdateWaitingJobsLabelOnStatusUpdate();
                            }
                        }
                    }
                });
            });
        }

        private bool IsPrintAndKeepJobStatusUpdate(StatusUpdatedMessage message)
        {
            // An update counts as a kept copy only when it carries an OriginalJobId and its
            // PrintJobId is not itself a listed job. For example, OriginalJobId "A" and PrintJobId
            // "B", with only "A" listed, goes to A's kept copies.
            return message.OriginalJobId != null && !_jobsViewModel.Jobs.Any(j => j.Id.Equals(message.PrintJobId));
        }

        // Update PrintAndKeep status
        private async Task UpdatePrintAndKeepJob(UniqueJob job, string jobId, DisplayPrintJobStatus newStatus)
        {
            // Update status if print and keep job already is being displayed
            bool foundPrintAndKeepJob = false;
            // A copy, because another kept copy may be added while a status change is awaited.
            foreach (var printAndKeepJob in job.PrintAndKeepJobs.ToList())
            {
                if (printAndKeepJob.JobId.Equals(jobId))
                {
                    foundPrintAndKeepJob = true;
                    // As with jobs, a kept copy's status only advances. The label fade runs first,
                    // and the status is assigned again afterwards in case no visible cell matched.
                    if (printAndKeepJob.JobStatus < newStatus)
                    {
                        await UpdatePrintAndKeepJobStatus(job, jobId, newStatus);
                        printAndKeepJob.JobStatus = newStatus;
                    }
                }
            }

            // Add print and keep job to list if it doesn't exist and the status is valid
            if (!foundPrintAndKeepJob && newStatus <= DisplayPrintJobStatus.AttentionRequired)
            {
                // A new kept copy is added only when its status is at or before AttentionRequired,
                // so a first message that already reports a later status adds nothing. The name
                // and icon come from the original job.
                job.PrintAndKeepJobs.Add(new PrintAndKeepJob()
                {
                    JobId = jobId,
                    PrintJobName = job.JobName,
                    PrintJobIcon = job.PrintJobIconParsed,
                    PrintJobIconColor = job.PrintJobIconColorParsed,
                    JobStatus = newStatus
                });

                job.UpdateHasPrintAndKeepJobs();
                job.UpdateHeight();
                // The nested list has grown, so the job's row is told to remeasure.
                ListViewCellHeight(job);
            }

            // This runs for every kept-copy message, matched or new, so the original job stops
            // showing as printing.
            job.IsPrinting = false;
            job.UpdateHasPrintAndKeepJobs();
            job.UpdateHeight();
        }

        // Set change listview cell height row is visible
        private void ListViewCellHeight(UniqueJob job)
        {
            // If the ListView has no TemplatedItems property, nothing is resized. Otherwise every
            // existing cell bound to a job with this Id gets ForceUpdateSize.
            var templateItemsViewProp = ItemsListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");

            if (templateItemsViewProp != null)
            {
                foreach (var item in templateItemsViewProp.GetValue(ItemsListView) as ITemplatedItemsList<Cell>)
                {
                    if (item.BindingContext != null && item.BindingContext is UniqueJob && (item.BindingContext as UniqueJob).Id.Equals(job.Id))
                    {
                        item.ForceUpdateSize();
                    }
                }
            }
        }

        // Update status label for job
        private async Task UpdateStatus(UniqueJob job, DisplayPrintJobStatus newStatus)
        {
            // Fades only the visible cell whose job has this Id; the status is assigned between
            // fade out and fade in so the new text appears while the label is invisible. It is set
            // again at the end, so a job with no realised cell (scrolled off or filtered out) keeps
            // it too.
            var templateItemsViewProp = ItemsListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");

            if (templateItemsViewProp != null)
            {
                var templatedItems = templateItemsViewProp.GetValue(ItemsListView);
                foreach (var item in templatedItems as ITemplatedItemsList<Cell>)
                {
                    if (item.BindingContext != null && item.BindingContext is UniqueJob && (item.BindingContext as UniqueJob).Id.Equals(job.Id))
                    {
                        Label statusLabel = (item.FindByName("StatusLabel") as Label);
                        await statusLabel.FadeTo(0, _fadeOutTime);
                        job.JobStatus = newStatus;
                        await statusLabel.FadeTo(1, _fadeInTime);
                    }
                }
            }

            job.JobStatus = newStatus;
        }

        // Update status label for PrintAndKeep job
        private async Task UpdatePrintAndKeepJobStatus(UniqueJob job, string printAndKeepJobId, DisplayPrintJobStatus newStatus)
        {
            var templateItemsViewProp = ItemsListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");

            if (templateItemsViewProp != null)
            {
                var templatedItems = templateItemsViewProp.GetValue(ItemsListView);
                foreach (var item in templatedItems as ITemplatedItemsList<Cell>)
                {
                    if (item.BindingContext != null && item.BindingContext is UniqueJob && (item.BindingContext as UniqueJob).Id.Equals(job.Id))
                    {
                        // Looks up the kept-copy list by the name PrintAndKeepJobs inside the
                        // matching job cell. The name must match the template.
                        ListView printAndKeepListView = (item.FindByName("PrintAndKeepJobs") as ListView);
                        var printAndKeepJobsProp = printAndKeepListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");

                        if (printAndKeepJobsProp != null)
                        {
                            var printAndKeepJobsTemplatedItems = printAndKeepJobsProp.GetValue(printAndKeepListView);
                            // A copy too: a kept copy added during a fade changes these cells.
                            foreach (var printAndKeepItem in (printAndKeepJobsTemplatedItems as ITemplatedItemsList<Cell>).ToList())
                            {
                                if (printAndKeepItem.BindingContext != null && printAndKeepItem.BindingContext is PrintAndKeepJob && (printAndKeepItem.BindingContext as PrintAndKeepJob).JobId.Equals(printAndKeepJobId))
                                {
                                    // The label is found by the name PrintAndKeeJobStatus, which
                                    // must match the template.
                                    Label printAndKeepJobStatus = (printAndKeepItem.FindByName("PrintAndKeeJobStatus") as Label);
                                    await printAndKeepJobStatus.FadeTo(0, _fadeOutTime);
                                    // The status goes onto the first kept copy in the job's list
                                    // with that JobId, not onto the cell's binding context.
                                    job.PrintAndKeepJobs.First(p => p.JobId == printAndKeepJobId).JobStatus = newStatus;
                                    await printAndKeepJobStatus.FadeTo(1, _fadeInTime);
                                }
                            }
                        }
                    }
                }
            }
        }

        //Job UI fades in on creation
        private async void Grid_BindingContextChanged(object sender, EventArgs e)
        {
            var grid = (Grid)sender;
            // Only a grid that starts at opacity 0 fades in, over 700 ms. A rebound grid that is
            // already visible is left as it is.
            if (grid.Opacity == 0)
            {
                await grid.FadeTo(1, 700);
            }
        }
    }
}
