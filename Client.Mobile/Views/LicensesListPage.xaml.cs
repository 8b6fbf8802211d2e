/*
 * Page bound to the licences view model; tapping a list item pushes a LicenseItemPage for the
 * tapped License onto this page's navigation stack.
 */
using Client.Mobile.Models;
using Client.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesListPage
    {
        private readonly ILicencesViewModel _licencesViewModel;

        public LicensesListPage(ILicencesViewModel licencesViewModel)
        {
            _licencesViewModel = licencesViewModel;
            BindingContext = _licencesViewModel;
            InitializeComponent();
        }

        private async void OnLicenseClicked(object sender, ItemTappedEventArgs e)
        {
            // If the tapped item is not a License, null is passed to the new page.
            var license = e.Item as License;
            await Navigation.PushAsync(new LicenseItemPage(license));
        }
    }
}
