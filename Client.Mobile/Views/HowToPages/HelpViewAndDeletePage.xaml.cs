/*
 * Help page that binds to itself to expose the configured theme, and pushes the release-print-job
 * help page from an event handler.
 */
using Client.Mobile.Config;
using Client.Mobile.Ui;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Client.Mobile.Views.HowToPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpViewAndDeletePage : ContentPage
    {
        public Theme Ui => ClientConfig.Theme;

        public HelpViewAndDeletePage()
        {
            InitializeComponent();

            // Making the page its own binding context lets XAML bindings reach Ui.
            BindingContext = this;
        }

        async void GoToReleaseJobsGuide(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new HelpReleasePrintJobPage());
        }
    }
}
