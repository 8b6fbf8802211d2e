/*
 * Bindable wrapper around PrintJobData for one row of a job list. Layout values such as heights,
 * opacity, margins and padding are computed on each read from JobStatus or from the number of
 * child print-and-keep entries. Setting JobStatus raises events for every status-derived property.
 * The count-derived properties HasPrintAndKeepJobs, ChildHeight and MainHeight are refreshed only
 * when callers invoke UpdateHasPrintAndKeepJobs or UpdateHeight after changing PrintAndKeepJobs.
 * Selected and Deleted are plain properties that raise no events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Client.Mobile.Config;
using Client.Mobile.Resources;
using Client.Mobile.Ui;
using Talmevio.Contracts;
using Xamarin.Forms;

namespace Client.Mobile.Models
{
    public class UniqueJob : PrintJobData, IIdentifiable, INotifyPropertyChanged
    {
        public ObservableCollection<PrintAndKeepJob> PrintAndKeepJobs { get; set; } = new ObservableCollection<PrintAndKeepJob>();

        public UniqueJob()
        {
        }

        public int ChildHeight
        {
            get
            {
                // Each child row takes 40 units; for example, 3 children give 120.
                return PrintAndKeepJobs.Count * 40;
            }
        }

        public int MainHeight
        {
            get
            {
                // Fixed base of 102 plus the child rows; for example, 3 children give 102 + 120 =
                // 222.
                return 102 + ChildHeight;
            }
        }

        public Theme Ui => ClientConfig.Theme;

        public string DisplayStatusText => StringResources.ResourceManager.GetString($"JobsViewDisplayStatusUpper{_jobStatus}");

        /// <summary>
        /// True for every status except NotPrinted and Failed; the opacity, visibility, height,
        /// margin and padding values below switch on this flag.
        /// </summary>
        public bool IsNotPrintedOrFailed => _jobStatus != DisplayPrintJobStatus.NotPrinted && _jobStatus != DisplayPrintJobStatus.Failed;

        public double Opacity => IsNotPrintedOrFailed ? 1.0 : 0.5;

        /// <summary>
        /// Yields the number 1 or 0 rather than a bool.
        /// </summary>
        public double IsVisible => IsNotPrintedOrFailed ? 1 : 0;
        public double Height => IsNotPrintedOrFailed ? 30 : 5;

        public Thickness IconMargin => IsNotPrintedOrFailed ? new Thickness(0, 38, 0, 0) : new Thickness(0, -12, 0, 0);
        public Thickness Padding => IsNotPrintedOrFailed ? new Thickness(0, -13, 0, 8) : new Thickness(0, 6, 0, -15);

        public bool HasPrintAndKeepJobs => PrintAndKeepJobs.Count > 0;

        public string UniqueId => Id;

        public string PrintJobIconParsed { get; set; }
        public Color PrintJobIconColorParsed { get; set; }

        public bool Selected
        {
            get; set;
        }

        public bool Deleted
        {
            get; set;
        }
        /// <summary>
        /// Adds the colour and monochrome page counts before turning them into text; for example, 2
        /// colour and 5 monochrome give "7".
        /// </summary>
        public string Pages => (Document.PagesColor + Document.PagesMonochrome).ToString();

        public Lazy<string> CreatedFormattedString
        {
            get
            {
                // A new Lazy is created on every read, so nothing is cached between reads; the
                // time is converted to local time before formatting.
                return new Lazy<string>(() => CreationTime.ToLocalTime().ToString("d MMM yyyy, HH:mm"));
            }
        }

        /// <summary>
        /// Must be called after PrintAndKeepJobs changes, because nothing else raises an event for
        /// HasPrintAndKeepJobs.
        /// </summary>
        public void UpdateHasPrintAndKeepJobs()
        {
            OnPropertyChanged(nameof(HasPrintAndKeepJobs));
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        Color _printJobIconColor;

        public Color PrintJobIconColor
        {
            get { return _printJobIconColor; }
            set { SetProperty(ref _printJobIconColor, value); }
        }

        bool _isPrinting;

        public bool IsPrinting
        {
            get { return _isPrinting; }
            set
            {
                SetProperty(ref _isPrinting, value);
                // IsNotPrinting is derived from _isPrinting, so it is notified together with
                // IsPrinting.
                OnPropertyChanged(nameof(IsNotPrinting));
            }
        }

        public bool IsNotPrinting => !_isPrinting;

        public void UpdateHeight()
        {
            // Only raises the events; both heights are recomputed from the current child count
            // when a binding reads them again.
            OnPropertyChanged(nameof(MainHeight));
            OnPropertyChanged(nameof(ChildHeight));
        }

        string _printJobIcon;

        public string PrintJobIcon
        {
            get { return _printJobIcon; }
            set { SetProperty(ref _printJobIcon, value); }
        }

        /// <summary>
        /// Computed on every read and never notified, so bound text changes only when the binding
        /// reads it again.
        /// </summary>
        public string TimeLeft => this.TimeLeftTextFormattedForDisplay();

        bool _expanded;

        public bool Expanded
        {
            get { return _expanded; }
            set { SetProperty(ref _expanded, value); }
        }

        DisplayPrintJobStatus _jobStatus;

        public DisplayPrintJobStatus JobStatus
        {
            get { return _jobStatus; }
            set
            {
                // The derived properties below are notified even when SetProperty found the status
                // unchanged.
                SetProperty(ref _jobStatus, value);
                OnPropertyChanged(nameof(DisplayStatusText));
                OnPropertyChanged(nameof(IsNotPrintedOrFailed));
                OnPropertyChanged(nameof(Opacity));
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged(nameof(Height));
                OnPropertyChanged(nameof(IconMargin));
                OnPropertyChanged(nameof(Padding));
            }
        }

        bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChanged

        public override string ToString()
        {
            // List displays that call ToString show the job name from the base data.
            return JobName;
        }
    }
}
