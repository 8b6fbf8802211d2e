/*
 * Code-behind for a help page that exposes the configured client theme to its XAML bindings.
 */
using Client.Mobile.Ui;
using Xamarin.Forms;

namespace Client.Mobile.Views.HowToPages
{
    public partial class HelpReleasePrintJobPage : ContentPage
    {
        public Ui.Theme Ui => Config.ClientConfig.Theme;

        public HelpReleasePrintJobPage()
        {
            InitializeComponent();

            // Setting the page as its own binding context lets XAML bind to the Ui theme property.
            BindingContext = this;
        }
    }
}
