/*
 * Loads the printers the current user can reach through the base collection class, gives each one
 * an icon and builds grouped lists for display. Every read of AllPrinters applies the current
 * search filter and splits the printers into recently used, direct and pull groups. The recently
 * used list is kept in memory, most recent first, and mirrored into Preferences by Id. It is
 * merged back in on each AllPrinters read. Setting JobName also sets JobIcon, which in turn sets
 * JobIconColor.
 */
using Talmevio.Contracts;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Client.Mobile.Models;
using Client.Mobile.Authentication;
using Xamarin.Forms;
using System.Windows.Input;
using Client.Mobile.Resources;
using Xamarin.Essentials;

namespace Client.Mobile.ViewModels
{
    public class PrintersViewModel : CollectionBaseViewModel<UniquePrinter>, IPrintersViewModel
    {
        /// <summary>
        /// The stored keys are this base plus a slot index from 0 to MAX_RECENT_PRINTERS - 1, one
        /// key per slot.
        /// </summary>
        private const string RECENT_PRINTER_BASE_KEY = "recentlyUsedPrinter";
        private const int MAX_RECENT_PRINTERS = 3;

        private Thickness _documentTitlePadding = new Thickness(7, 0, 7, 0);
        public Thickness DocumentTitlePadding
        {
            get { return _documentTitlePadding; }
            set { 
                _documentTitlePadding = value;
                OnPropertyChanged(nameof(DocumentTitlePadding));
                }
        }

        private double _documentTitleHeightRequest = 50;
        public double DocumentTitleHeightRequest
        {
            get { return _documentTitleHeightRequest; }
            set { 
                _documentTitleHeightRequest = value;
                OnPropertyChanged(nameof(DocumentTitleHeightRequest));
            }
        }

        string _filePath;
        string _jobName;
        string _jobIcon;
        string _searchFilter;
        Color _jobIconColor;

        /// <summary>
        /// Position in this list is the sort order of the recently used group, with index 0 the
        /// most recent.
        /// </summary>
        readonly List<UniquePrinter> _recentlyUsedPrinters;
        readonly IActiveTenantAccessor _activeTenantAccessor;

        List<TalmevioUserTenant> _tenantsList = new List<TalmevioUserTenant>();

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;

            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public PrintersViewModel(
            ITokenAccessor<UserTokenAccessor> userTokenAccessor,
            IMessageHandlerFactory<UniquePrinter> factory,
            IActiveTenantAccessor activeTenantAccessor) : base(userTokenAccessor, factory)
        {
            _activeTenantAccessor = activeTenantAccessor;
            _recentlyUsedPrinters = new List<UniquePrinter>();
        }

        /// <summary>
        /// Every exception from the base load ends in a long alert rather than propagating. When
        /// the load succeeds, icons are recomputed for all items and AllPrinters is raised so the
        /// groups are rebuilt.
        /// </summary>
        public override async Task ReLoadItemsAsync(string path = "")
        {
            try
            {
                await base.ReLoadItemsAsync(path);
                foreach (UniquePrinter printer in Items)
                {
                    printer.PrinterIcon = IconHelper.GetIcon(printer);
                }
                OnPropertyChanged(nameof(AllPrinters));
            }
            catch (System.Exception ex)
            {
                ShowLongAlert(string.Format(StringResources.AlertUnableToLoadPrintersMessage, ex.Message));
            }
        }
        public IList<TalmevioUserTenant> Tenants => _tenantsList;
        /// <summary>
        /// Replaces the cached tenant list with a snapshot from the accessor. It returns the tenant
        /// whose TenantId equals CurrentTenantId, or null when none matches.
        /// </summary>
        public TalmevioUserTenant ReLoadTenants()
        {
            _tenantsList = _activeTenantAccessor.Tenants.ToList();
            OnPropertyChanged(nameof(Tenants));
            return _tenantsList.FirstOrDefault(t => t.TenantId == _activeTenantAccessor.CurrentTenantId);
        }

        public string FilePath
        {
            get { return _filePath; }
            set { SetProperty<string>(ref _filePath, value, nameof(FilePath)); }
        }

        /// <summary>
        /// This sets the flag only on the given printer and leaves the Selected value of other
        /// printers unchanged.
        /// </summary>
        protected override void Select(UniquePrinter printer)
        {
            printer.Selected = true;
        }

        public string JobName
        {
            get { return _jobName; }
            // The icon, and through it the color, is derived from the incoming value before
            // _jobName is stored. Handlers of the JobIcon and JobIconColor notifications therefore
            // still read the previous JobName.
            set
            {
                //bug #78801 - The job icon should change whenever the JobName changes
                JobIcon = IconHelper.GetIconFromJobName(value);
                SetProperty<string>(ref _jobName, value, nameof(JobName));
            }
        }
        public string JobIcon
        {
            get { return _jobIcon; }
            private set { 
                // The color is derived from the icon string, so it changes together with each icon
                // change.
                JobIconColor = IconHelper.GetJobIconColor(value);
                SetProperty<string>(ref _jobIcon, value, nameof(JobIcon));
                }
        }

        public Color JobIconColor
        {
            get { return _jobIconColor; }
            private set { SetProperty<Color>(ref _jobIconColor, value, nameof(JobIconColor)); }
        }

        /// <summary>
        /// Each read of this property returns a new Command. ReLoadItemsAsync handles its own
        /// errors, so IsRefreshing is cleared again after a failed load as well.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            IsRefreshing = true;
            await ReLoadItemsAsync("printer/filter/currentuser/accessgroups");
            IsRefreshing = false;
            OnPropertyChanged(nameof(AllPrinters));
        }
        );

        public void UpdateSearchFilter(string filter)
        {
            _searchFilter = filter;
            OnPropertyChanged(nameof(AllPrinters));
        }

        /// <summary>
        /// The groups are rebuilt from Items on every read and nothing is cached, so raising
        /// AllPrinters is what refreshes the view.
        /// </summary>
        public IList<PrinterGroup> AllPrinters {
            get {
                LoadRecentlyUsedPrinters();

                IEnumerable<UniquePrinter> printers;

                // The filter is trimmed, and both the filter and the names are lower-cased before
                // matching. For example, " Lab " becomes "lab" and matches "Main LAB 2".
                if (!string.IsNullOrWhiteSpace(_searchFilter))
                {
                    printers = Items.Where(printer => printer.Name.ToLower().Contains(_searchFilter.Trim().ToLower()));
                }
                else
                {
                    printers = Items;
                }

                var itemsList = printers.ToList();

                // A recent printer also stays in its direct or pull group. A recent entry that is
                // not among the filtered items is left out. For example, recent [B, A] lists B
                // before A.
                var recentlyUsedPrinters = itemsList.Where(p => _recentlyUsedPrinters.Contains(p))
                                                    .OrderBy(p => _recentlyUsedPrinters.IndexOf(p));
                var pullPrinters = itemsList.Where(p => p.Type == PrinterType.Pull)
                                                  .OrderBy(p => p.Name);
                var directPrinters = itemsList.Where(p => p.Type == PrinterType.Direct)
                                                  .OrderBy(p => p.Name);
                var recentlyUsedPrinterGroup = new PrinterGroup(StringResources.PrintersViewRecentlyUsedPrinterGroupName);
                recentlyUsedPrinterGroup.AddRange(recentlyUsedPrinters);
               var directPrinterGroup = new PrinterGroup(StringResources.PrintersViewDirectPrinterGroupName);
                directPrinterGroup.AddRange(directPrinters);
                var pullPrinterGroup = new PrinterGroup(StringResources.PrintersViewPullPrinterGroupName);
                pullPrinterGroup.AddRange(pullPrinters);
                var printerList = new List<PrinterGroup>();
                // The recently used group is added only when it is non-empty. The direct and pull
                // groups are always added, in that order, even when they are empty.
                if (recentlyUsedPrinterGroup.Count > 0)
                {
                    printerList.Add(recentlyUsedPrinterGroup);
                }
                printerList.Add(directPrinterGroup);
                printerList.Add(pullPrinterGroup);
                return printerList;
            }
        }

        /// <summary>
        /// With the list [A, B, C], choosing D drops C and gives [D, A, B]. Choosing B instead
        /// gives [B, A, C].
        /// </summary>
        public void UpdateRecentlyUsedPrinters(UniquePrinter printer)
        {
            // Removing an existing entry first moves a reselected printer to the front without
            // duplicating it; by id, since a reload may have left an entry of an earlier load.
            _recentlyUsedPrinters.RemoveAll(p => p.Id == printer.Id);

            // After an existing match has been removed, this drops the oldest entry at the end so
            // that the new insert keeps the count at MAX_RECENT_PRINTERS.
            if (_recentlyUsedPrinters.Count >= MAX_RECENT_PRINTERS){
                _recentlyUsedPrinters.RemoveAt(_recentlyUsedPrinters.Count - 1);
            }
            _recentlyUsedPrinters.Insert(0, printer);
            PersistRecentlyUsedPrinters();
        }

        public void PersistRecentlyUsedPrinters()
        {
            for(int i = 0; i < _recentlyUsedPrinters.Count; i++)
            {
                // Slot i receives the Id of entry i, so the newest printer is always stored under
                // slot 0.
                Preferences.Set(RECENT_PRINTER_BASE_KEY + i.ToString(), _recentlyUsedPrinters.ElementAt(i).Id);
            }
        }

        /// <summary>
        /// This runs on every AllPrinters read. Stored Ids are looked up in the current Items.
        /// Missing keys and unknown Ids are skipped, and printers already in the list are not added
        /// again. Found printers are appended after the in-memory entries.
        /// </summary>
        public void LoadRecentlyUsedPrinters()
        {
            for (int i = 0; i < MAX_RECENT_PRINTERS; i++)
            {
                string key = RECENT_PRINTER_BASE_KEY + i.ToString();
                if (Preferences.ContainsKey(key))
                {
                    var printerId = Preferences.Get(key, "");
                    var foundPrinter = Items.FirstOrDefault(p => p.Id == printerId);
                    if (foundPrinter != null && !_recentlyUsedPrinters.Contains(foundPrinter))
                    {
                        _recentlyUsedPrinters.Add(foundPrinter);
                    }
                }
            }
        }
    }
}
