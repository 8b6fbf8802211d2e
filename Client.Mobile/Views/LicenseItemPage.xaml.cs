/*
 * Displays one License on a compiled XAML page by making that license the page's binding context.
 */
namespace Client.Mobile.Views
{
    using Client.Mobile.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseItemPage : ContentPage
    {
        readonly License _license;

        public LicenseItemPage(License license)
        {
            _license = license;
            // Set before InitializeComponent, so the elements it builds inherit the license as
            // their binding context.
            BindingContext = _license;
            InitializeComponent();
        }
    }
}
