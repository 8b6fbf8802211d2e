using System;
using Client.Mobile.Messages;
using Client.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        private readonly IAccountViewModel _accountViewModel;
        private readonly NavigationPage _scanQrPage;
        private readonly ILicencesViewModel _licencesViewModel;

        public AccountPage(IAccountViewModel accountViewModel, NavigationPage scanQrPage, ILicencesViewModel licencesViewModel)
        {
            InitializeComponent();

            // The same view model serves as the XAML binding source and as the target of the
            // sign-in and sign-out calls below.
            BindingContext = _accountViewModel = accountViewModel;

            _scanQrPage = scanQrPage;
            _licencesViewModel = licencesViewModel;
        }

        public async void OnHelpButtonClicked(object sender, EventArgs eventArgs)
        {
            await Navigation.PushAsync(new HelpPage());
        }

        protected override void OnAppearing()
        {
            // Runs every time the page becomes visible, not only the first time.
            _accountViewModel.SignIn();
        }

        public void OnSignOutClicked(object sender, EventArgs eventArgs)
        {
            _accountViewModel.SignOut();
            // Subscribers must register for this message type with the same string key, or they
            // will not receive it.
            MessagingCenter.Send(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");

            // Only pops when the release jobs page is on top of the scan navigation stack,
            // returning that stack to its previous page.
            if (_scanQrPage.CurrentPage is ReleaseJobsPage)
            {
                Device.BeginInvokeOnMainThread(async () => { await _scanQrPage.Navigation.PopAsync(); });
            }

            // Signs in again straight after signing out.
            _accountViewModel.SignIn();
        }

        public async void OnLicensesClicked(object sender, EventArgs e)
        {
            // Passes the licences view model that was injected through the constructor.
            await Navigation.PushAsync(new LicensesListPage(_licencesViewModel));
        }
    }
}
