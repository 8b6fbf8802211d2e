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
        /// <see cref="BaseViewModel.Ui"/>
        /// </summary>
        Theme Ui { get; }
        
        /// <summary>
        /// <see cref="BaseViewModel.IsBusy"/>
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// Raised when a bound property changes, so bindings stay current.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// <see cref="BaseViewModel.ShowShortAlert"/>
        /// </summary>
        void ShowShortAlert(string msg);
        
        /// <summary>
        /// <see cref="BaseViewModel.ShowLongAlert"/>
        /// </summary>
        void ShowLongAlert(string msg);
    }
}
