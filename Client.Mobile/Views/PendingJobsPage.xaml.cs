/*
 * Shows the user's pending print jobs from an injected view model, with a search bar,
 * tap-to-select, deletion and a tenant picker. Each time the page appears, the jobs are reloaded
 * and the picker is set to the tenant the view model returns. A volatile flag makes the picker's
 * change handler ignore that assignment, so only a user's choice switches tenant and reloads.
 * Status messages from MessagingCenter are handled on the main thread, where a job's status only
 * moves forward and its visible cell fades through the change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Messages;
using Client.Mobile.Models;
using Client.Mobile.Resources;
using Client.Mobile.ViewModels;
using Talmevio.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.Xaml;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingJobsPage : ContentPage
    {
        /// <summary>
        /// True only while FetchPrintJobs assigns the picker, so
        /// ActiveTenant_OnSelectedIndexChanged skips that change instead of switching tenant and
        /// calling FetchPrintJobs again.
        /// </summary>
        private volatile bool _settingActiveTenant;
        /// <summary>
        /// Fade durations in milliseconds, shared by the search bar and status label animations.
        /// </summary>
        private static uint _fadeOutTime = 150;
        private static uint _fadeInTime = 350;

        private readonly IActiveTenantAccessor _activeTenantAccessor;
        private readonly IJobsViewModel _jobsViewModel;

        public PendingJobsPage(IJobsViewModel viewModel, IActiveTenantAccessor activeTenantAccessor)
        {
            _activeTenantAccessor = activeTenantAccessor;
            InitializeComponent();
            Title = StringResources.PendingJobsPageTitle;
            BindingContext = _jobsViewModel = viewModel;
            ItemsListView.HeightRequest = DeviceDisplay.MainDisplayInfo.Height;

            // Subscribing here rather than in OnAppearing registers one handler per page instance,
            // so reappearing does not add a second one.
            HandleReceivedMessages();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await FetchPrintJobs();
        }

        private async Task FetchPrintJobs()
        {
            try
            {
                await _jobsViewModel.ReLoadItemsAsync("printjob/user/all");
                // The flag is raised only around the picker assignment, and the finally clears it
                // even if loading throws.
                _settingActiveTenant = true;
                ActiveTenant.SelectedItem = _jobsViewModel.ReLoadTenants();
            }
            finally
            {
                _settingActiveTenant = false;
            }
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The type test is against the concrete JobsViewModel, so with any other
            // IJobsViewModel the search text changes nothing.
            if (BindingContext is JobsViewModel viewModel)
            {
                viewModel.UpdateSearchFilter(e.NewTextValue);
            }
        }

        private void SearchBtn_OnClicked(object sender, EventArgs e)
        {
            if (!PendingJobsSearch.IsVisible)
            {
                PendingJobsSearch.IsVisible = true;
                // Focus is queued on the main thread so it runs after the visibility change has
                // been handled.
                Device.BeginInvokeOnMainThread(() => PendingJobsSearch.Focus());
            }
            else
            {
                PendingJobsSearch.IsVisible = false;
                // Hiding the search bar also dismisses the keyboard through the platform
                // IKeyboardHelper service.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        private void ToggleSelection(object sender, ItemTappedEventArgs e)
        {
            var job = e.Item as UniqueJob;

            // Only New or Ready jobs can be selected, and taps on jobs in any other status are
            // ignored.
            if (job.JobStatus == DisplayPrintJobStatus.New || job.JobStatus == DisplayPrintJobStatus.Ready)
            {
                _jobsViewModel.ToggleSelection(job);
            }
        }

        private void DeleteSelection(object sender, EventArgs e)
        {
            _jobsViewModel.DeleteSelection();
        }

        private void Isvisible_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler receives every property change on the layout, but only IsVisible changes
            // start a fade.
            if (e.PropertyName != nameof(IsVisible))
                return;

            var stackLayout = (StackLayout)sender;
            if (!stackLayout.IsVisible)
            {
                stackLayout.FadeTo(0, _fadeOutTime);
            }
            else
            {
                stackLayout.FadeTo(1, _fadeInTime);
            }
        }

        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            // Each cell gets its background from the view model as it appears, because cells are
            // created and reused while scrolling.
            _jobsViewModel.SetBackground((sender as ViewCell)?.View);
        }

        private void HandleReceivedMessages()
        {
            MessagingCenter.Subscribe<StatusUpdatedMessage>(this, nameof(StatusUpdatedMessage), message =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Looked up in all items, not only those the search shows, so a hidden job's
                    // status is kept for when it shows again.
                    var job = _jobsViewModel.Items.FirstOrDefault(j => j.Id.Equals(message.PrintJobId));
                    // A status is applied only if it is higher, so late or duplicate messages
                    // cannot move a job back. The job is unselected before the change, and the
                    // waiting label is refreshed whether or not a job matched.
                    if (job != null && job.JobStatus < message.NewStatus)
                    {
                        _jobsViewModel.UnSelectJob(job);
                        await UpdateStatus(job, message.NewStatus);
                    }

                    _jobsViewModel.UpdateWaitingJobsLabelOnStatusUpdate();
                });
            });
        }

        private async Task UpdateStatus(UniqueJob job, DisplayPrintJobStatus newStatus)
        {
            // ListView does not expose its created cells publicly, so TemplatedItems is read by
            // reflection; if it is missing, no fade runs. The status is set at the end either way,
            // so a job with no realised cell (scrolled off or filtered out) keeps it too.
            var propertyInfo = ItemsListView.GetType().GetRuntimeProperties().FirstOrDefault(info => info.Name == "TemplatedItems");
            if (propertyInfo != null)
            {
                var templatedItems = propertyInfo.GetValue(ItemsListView);
                
                foreach (ViewCell cell in (templatedItems as ITemplatedItemsList<Cell>))
                {
                    // Cells are matched by job Id, so each realised cell bound to the same job
                    // fades.
                    if (cell?.BindingContext != null && cell.BindingContext is UniqueJob &&(cell.BindingContext as UniqueJob).Id.Equals(job.Id))
                    {
                        var statusLabel = cell.FindByName("StatusLabel") as Label;
                        await statusLabel.FadeTo(0, _fadeOutTime);
                        // Setting the status between the two fades swaps the label text while it
                        // is invisible.
                        job.JobStatus = newStatus;
                        await statusLabel.FadeTo(1, _fadeInTime);
                    }
                }
            }

            job.JobStatus = newStatus;
        }

        private async void ActiveTenant_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settingActiveTenant)
            {
                return;
            }

            // A cleared picker yields null and is ignored.
            var tenant = ActiveTenant.SelectedItem as TalmevioUserTenant;
            if (tenant == null) return;

            _activeTenantAccessor.ChangeCurrentTenant(tenant.TenantId);

            // This reload raises the guard flag, so its own picker assignment does not re-enter
            // this handler.
            await FetchPrintJobs();
        }
    }
}
