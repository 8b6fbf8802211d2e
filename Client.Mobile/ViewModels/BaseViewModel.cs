/*
 * Base for view models. It exposes the theme from ClientConfig and an IsBusy flag for progress
 * binding. Its alert helpers forward to an IMessage service that is resolved from
 * DependencyService once, at construction.
 */
using Client.Mobile.Abstractions;
using Client.Mobile.Config;
using Client.Mobile.Ui;
using Xamarin.Forms;

namespace Client.Mobile.ViewModels
{
    public abstract class BaseViewModel : PropertyChangedBase, IBaseViewModel
    {
        public Theme Ui => ClientConfig.Theme;

        #region Private Members

        private bool _isBusy;
        private readonly IMessage _msgService;
        #endregion

        #region Constructor

        protected BaseViewModel()
        {
            // Resolved once per instance; both alert methods use this same service.
            _msgService = DependencyService.Get<IMessage>();
        }
        #endregion

        #region Properties
        // Property binding to the one flag documents that the view model is processing and showing progress to user
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        #endregion

        #region Methods
        public void ShowShortAlert(string msg)
        {
            _msgService.ShortAlert(msg);
        }

        public void ShowLongAlert(string msg)
        {
            _msgService.LongAlert(msg);
        }
        #endregion
    }
}
