/*
 * Holds the user's print jobs in the inherited Items collection and derives from them a filtered,
 * sorted Jobs view, a "waiting jobs" summary label, striped row backgrounds and per-job icons. Any
 * change to Items recomputes the label and raises Jobs, and ReLoadItemsAsync refreshes the list,
 * assigns icons and turns load failures into alerts. Selected jobs show a check icon; deletion
 * goes through the base pending-delete state with an undo snackbar, and DeleteJobsAsync later
 * sends the pending jobs to the abort endpoint. Tenants are copied from the active tenant accessor
 * on demand.
 */
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Models;
using Client.Mobile.Resources;
using Client.Mobile.Ui;
using Talmevio.Contracts;
using Talmevio.DataAccess.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Client.Mobile.ViewModels
{
    public class JobsViewModel : CollectionBaseViewModel<UniqueJob>, IJobsViewModel
    {
        /// <summary>
        /// Stripe toggle used by SetBackground; reset to false on each reload so the first newly
        /// colored row after a reload is white.
        /// </summary>
        private bool _isRowEven;
        private bool _isRefreshing;
        protected string _searchFilter;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private List<TalmevioUserTenant> _tenantsList = new List<TalmevioUserTenant>();

        private readonly IActiveTenantAccessor _activeTenantAccessor;

        /// <summary>
        /// Applied only when a search filter is set; without a filter Jobs returns Items with every
        /// status.
        /// </summary>
        protected virtual HashSet<DisplayPrintJobStatus> EligibleStatuses { get; } = new HashSet<DisplayPrintJobStatus> {
            DisplayPrintJobStatus.Ready,
            DisplayPrintJobStatus.Succeeded,
            DisplayPrintJobStatus.Processing,
            DisplayPrintJobStatus.Uploading,
            DisplayPrintJobStatus.Failed,
            DisplayPrintJobStatus.Aborted
        };

        public JobsViewModel(
            ITokenAccessor<UserTokenAccessor> userTokenAccessor,
            IMessageHandlerFactory<UniqueJob> factory,
            IActiveTenantAccessor activeTenantAccessor) : base(userTokenAccessor, factory)
        {
            _activeTenantAccessor = activeTenantAccessor;
            // Every add, remove or reset of Items recounts the label and notifies bindings of
            // Jobs, which is computed and raises no change notification itself.
            Items.CollectionChanged += (sender, args) =>
            {
                UpdateWaitingJobsLabelOnLoad();
                OnPropertyChanged(nameof(Jobs));
            };
        }

        private void UpdateWaitingJobsLabelOnLoad()
        {
            // Items?. yields null only when Items is null, and a null count leaves the label at
            // the no-jobs-ready text.
            int? numberOfReadyJobs = Items?.Count(j => j.DisplayStatus == DisplayPrintJobStatus.Ready);
            int? numberOfProcessingJobs = Items?.Count(j => j.DisplayStatus == DisplayPrintJobStatus.Processing);
            UpdateWaitingJobsLabel(numberOfReadyJobs, numberOfProcessingJobs);
        }

        public void UpdateWaitingJobsLabelOnStatusUpdate()
        {
            // Counts JobStatus rather than DisplayStatus; ReLoadItemsAsync copies DisplayStatus
            // into JobStatus, so right after a reload both methods give the same counts.
            int? numberOfReadyJobs = Items?.Count(j => j.JobStatus == DisplayPrintJobStatus.Ready);
            int? numberOfProcessingJobs = Items?.Count(j => j.JobStatus == DisplayPrintJobStatus.Processing);
            UpdateWaitingJobsLabel(numberOfReadyJobs, numberOfProcessingJobs);
        }

        /// <summary>
        /// For example, 3 ready and 1 processing gives the formatted several-ready text followed by
        /// ",  " and the one-processing text, while 0 ready and 0 processing gives the
        /// no-jobs-ready text with an empty suffix.
        /// </summary>
        private void UpdateWaitingJobsLabel(int? numberOfReadyJobs, int? numberOfProcessingJobs)
        {
            var numberOfReadyText = StringResources.JobsViewNoJobsReady;

            if (numberOfReadyJobs != null)
            {
                if (numberOfReadyJobs == 1)
                {
                    numberOfReadyText = StringResources.JobsViewOneJobReady;
                }
                else if (numberOfReadyJobs > 1)
                {
                    numberOfReadyText = string.Format(StringResources.JobsViewSeveralJobsReady, numberOfReadyJobs);
                }
            }

            var numberOfProcessingText = "";

            if (numberOfProcessingJobs != null)
            {
                if (numberOfProcessingJobs == 1)
                {
                    numberOfProcessingText = ",  " + StringResources.JobsViewOneJobProcessing;
                }
                else if (numberOfProcessingJobs > 1)
                {
                    numberOfProcessingText = ",  " + string.Format(StringResources.JobsViewSeveralJobsProcessing, numberOfProcessingJobs);
                }
            }

            WaitingJobsLabel = numberOfReadyText + numberOfProcessingText;
            OnPropertyChanged(nameof(WaitingJobsLabel));
        }

        /// <summary>
        /// Selection is ignored while a delete is pending; otherwise the job icon becomes a dark
        /// gray check.
        /// </summary>
        protected override void Select(UniqueJob job)
        {
            if (PendingDelete)
            {
                return;
            }
            base.Select(job);
            job.PrintJobIcon = GIcon.Check;
            job.PrintJobIconColor = ClientConfig.Theme.ColorDarkGray;
        }

        protected override void DeSelect(UniqueJob job)
        {
            base.DeSelect(job);
            // Restores the icon and color that ReLoadItemsAsync stored in the parsed properties.
            job.PrintJobIcon = job.PrintJobIconParsed;
            job.PrintJobIconColor = job.PrintJobIconColorParsed;
        }

        public override void DeleteSelection()
        {
            base.DeleteSelection();
            DependencyService.Get<ISnackbar>().ShowUndo(this);
        }

        public void SetBackground(View view)
        {
            // Only rows still at the default color are colored, so a row that already has a color
            // keeps it and does not flip the stripe.
            if (view.BackgroundColor == Color.Default)
            {
                view.BackgroundColor = _isRowEven ? ClientConfig.Theme.ColorLightGray : ClientConfig.Theme.ColorWhite;
                _isRowEven = !_isRowEven;
            }
        }

        public void SetBackground(View view, Color color)
        {
            view.BackgroundColor = color;
        }

        public string WaitingJobsLabel { get; protected set; }

        /// <summary>
        /// With a filter, the match is a case-insensitive substring test on the trimmed filter ("
        /// rep " matches "Report.pdf"); Ready jobs come first, then the rest in status enum order,
        /// newest first within each status, and the result is a new list.
        /// </summary>
        public virtual IList<UniqueJob> Jobs => string.IsNullOrWhiteSpace(_searchFilter) ? Items : Items.Where(job => job.JobName.ToLower().Contains(_searchFilter.Trim().ToLower())).Where(j => EligibleStatuses.Contains(j.DisplayStatus)).OrderByDescending(j => j.DisplayStatus == DisplayPrintJobStatus.Ready).ThenBy(j => j.DisplayStatus).ThenByDescending(j => j.Created).ToList();


        public void AddPrintJob(UniqueJob printJob)
        {
            AddItem(printJob);
            OnPropertyChanged(nameof(Jobs));
        }

        public void RemoveJobFromList(UniqueJob printJob)
        {
            Delete(printJob.Id);
        }

        /// <summary>
        /// Every failure is caught and shown as an alert, with the more specific exception types
        /// checked first, so callers such as RefreshCommand always continue and reset IsRefreshing.
        /// </summary>
        public override async Task ReLoadItemsAsync(string path = "")
        {
            try
            {
                await base.ReLoadItemsAsync(path);
                _isRowEven = false;
                foreach (var item in Items)
                {
                    item.JobStatus = item.DisplayStatus;
                    // The chained assignment saves the computed icon and color in both the current
                    // and the parsed properties, so DeSelect can restore them later.
                    item.PrintJobIcon = item.PrintJobIconParsed = IconHelper.GetIconFromJobName(item.JobName);
                    item.PrintJobIconColor = item.PrintJobIconColorParsed =
                        IconHelper.GetJobIconColor(item.PrintJobIcon);
                }

                OnPropertyChanged(nameof(Jobs));
            }
            catch (HttpUnauthorizedException)
            {
                ShowLongAlert(StringResources.JobsViewNoAccess);
            }
            catch (HttpRequestException)
            {
                ShowLongAlert(StringResources.JobsViewFailedToLoadJobsCheckConnection);
            }
            catch (HttpClientException httpClientException)
            {
                ShowLongAlert(string.Format(StringResources.JobsViewFailedToLoadJobsWithStatusCode,
                    httpClientException.StatusCode));
            }
            catch (Exception)
            {
                ShowLongAlert(StringResources.JobsViewFailedToLoadJobsGeneric);
            }
        }
        public void UnSelectJob(UniqueJob job)
        {
            DeSelect(job);
        }

        public IList<TalmevioUserTenant> Tenants => _tenantsList;
        public TalmevioUserTenant ReLoadTenants()
        {
            // The list is replaced by a fresh copy; the return value is the tenant whose id
            // matches CurrentTenantId, or null if none matches.
            _tenantsList = _activeTenantAccessor.Tenants.ToList();
            OnPropertyChanged(nameof(Tenants));
            return _tenantsList.FirstOrDefault(t => t.TenantId == _activeTenantAccessor.CurrentTenantId);
        }

        public async Task DeleteJobsAsync()
        {
            // With nothing pending, no request is sent.
            if (!PendingDeleteItems.Any())
            {
                return;
            }

            await AuthWebClient.PostAsync("printjob/abort",
                PendingDeleteItems.Values.Select(j => j.UniqueId).ToArray(), System.Threading.CancellationToken.None);

            // The pending set is cleared only after the abort post completes, so if the post
            // throws, the jobs stay pending.
            PendingDeleteItems.Clear();
        }

        /// <summary>
        /// Each read of this property builds a new Command, which reloads all of the user's print
        /// jobs while showing the refresh indicator.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            IsRefreshing = true;
            await ReLoadItemsAsync("printjob/user/all");
            IsRefreshing = false;
        });

        public void UpdateSearchFilter(string filter)
        {
            // The filter is stored as given; Jobs trims it when the list is evaluated.
            _searchFilter = filter;
            OnPropertyChanged(nameof(Jobs));
        }
    }
}
