using System.ComponentModel;
using Client.Mobile.Ui;

namespace Client.Mobile.ViewModels
{
    /// <summary>
    /// Shared view-model members: theme, busy flag, change notification and alerts.
    /// </summary>
    public interface IBaseViewModel
    {
        /// <summary>
        /// <see cref="ViewModelBase.Ui"/>
        /// </summary>
        Theme Ui { get; }
        
        /// <summary>
        /// <see cref="ViewModelBase.IsBusy"/>
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// Raised when a bound property changes, so bindings stay current.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// <see cref="ViewModelBase.ShowShortAlert"/>
        /// </summary>
        void ShowShortAlert(string msg);
        
        /// <summary>
        /// <see cref="ViewModelBase.ShowLongAlert"/>
        /// </summary>
        void ShowLongAlert(string msg);
    }
}
