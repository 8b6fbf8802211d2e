/*
 * Bindable model for one print-and-keep entry. JobStatus stores the status and raises change
 * events for itself and for DisplayStatusText, whose text is looked up in string resources by the
 * status name. The other properties are plain and raise no events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Client.Mobile.Resources;
using Talmevio.Contracts;
using Xamarin.Forms;

namespace Client.Mobile.Models
{
    public class PrintAndKeepJob : INotifyPropertyChanged
    {
        DisplayPrintJobStatus _jobStatus;

        /// <summary>
        /// The resource key is a fixed prefix followed by the enum value's name, so each status
        /// value needs a matching resource entry.
        /// </summary>
        public string DisplayStatusText => StringResources.ResourceManager.GetString($"JobsViewDisplayStatusUpper{_jobStatus}");

        public string JobId { get; set; }
        public string PrintJobName { get; set; }
        public string PrintJobIcon { get; set; }
        public Color PrintJobIconColor { get; set; }
        public Thickness Margin => new Thickness(0, -12, 0, 0);

        public DisplayPrintJobStatus JobStatus
        {
            get { return _jobStatus; }
            set
            {
                SetProperty(ref _jobStatus, value);
                // Raised even when SetProperty found no change, so listeners can get a
                // DisplayStatusText event with the status unchanged.
                OnPropertyChanged(nameof(DisplayStatusText));
            }
        }

        bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // Equal values under the default comparer return false and raise nothing; otherwise
            // the value is stored, onChanged runs, then the caller's property name is notified.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
