/*
 * Bindable wrapper around Printer that adds list-row state. PrinterIcon and Selected raise
 * PropertyChanged through two helpers that do the same thing. Deleted and Expanded are plain
 * properties that raise no events. UniqueId returns the base Id, and Ui returns the configured
 * theme.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Client.Mobile.Annotations;
using Client.Mobile.Config;
using Talmevio.Contracts;

namespace Client.Mobile.Models
{
    public class UniquePrinter : Printer, IIdentifiable, INotifyPropertyChanged
    {
        public UniquePrinter()
        {
        }

        public Ui.Theme Ui => ClientConfig.Theme;

        public string UniqueId => Id;

        public bool Deleted { get; set; }

        public bool Expanded { get; set; }

        private string _printerIcon;

        public string PrinterIcon
        {
            get => _printerIcon;
            set
            {
                // Notifies on every assignment, even when the new icon equals the old one.
                _printerIcon = value;
                NotifyPropertyChanged();
            }
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Unlike PrinterIcon, setting the same value returns early and raises no event.
                if (_selected == value) return;
                _selected = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The attribute marks this method as raising PropertyChanged for the calling member's
        /// name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
