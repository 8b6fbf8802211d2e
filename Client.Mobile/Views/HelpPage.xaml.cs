/*
 * Builds a help screen listing three how-to guides, each pairing a localized title with its own
 * page, and pushes a guide's page onto the navigation stack when its list cell is tapped.
 */
using Client.Mobile.Resources;
using Client.Mobile.Ui;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Client.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HowToGuide
    {
        public string Name { get; set; }
        public ContentPage Page { get; }

        public HowToGuide(string name, ContentPage page)
        {
            Name = name;
            Page = page;
        }

        /// <summary>
        /// Returns the title, so anything that shows the object as text displays the guide name.
        /// </summary>
        public override string ToString() => Name;
    }

    public partial class HelpPage : ContentPage
    {
        /// <summary>
        /// Read from the client config on every access, not cached here.
        /// </summary>
        public Theme Ui => Config.ClientConfig.Theme;

        public HowToGuide MobilePrintGuide { get; private set; }
        public HowToGuide ReleaseJobsGuide { get; private set; }
        public HowToGuide ViewAndDeleteGuide { get; private set; }

        public HelpPage()
        {
            InitializeComponent();

            MobilePrintGuide = new HowToGuide(
                StringResources.HelpMobilePrintTitle, 
                new HowToPages.HelpMobilePrint());
            ReleaseJobsGuide = new HowToGuide(
                StringResources.HelpReleaseJobsTitle, 
                new HowToPages.HelpReleasePrintJobPage());
            ViewAndDeleteGuide = new HowToGuide(
                StringResources.HelpViewAndDeleteJobsTitle, 
                new HowToPages.HelpViewAndDeletePage());

            // Binding to the page itself lets the XAML reach Ui and the guide properties by name.
            // The guides are created first, since these properties raise no change notification.
            BindingContext = this;
        }

        async void OnHowToGuideTapped(object sender, System.EventArgs e)
        {
            // The tapped cell's BindingContext is taken to be the guide it shows. Its prebuilt
            // page is pushed, so each tap reuses the same page object.
            var htg = (sender as ViewCell).BindingContext as HowToGuide;
            await Navigation.PushAsync(htg.Page);
        }
    }
}
