/*
 * Code-behind for a XAML help page that loads its compiled layout and binds to itself, so markup
 * bindings can reach the shared theme.
 */
namespace Client.Mobile.Views.HowToPages {
    using Client.Mobile.Resources;
    using Client.Mobile.Ui;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class HelpMobilePrint : Xamarin.Forms.ContentPage {
        public Client.Mobile.Ui.Theme Ui {
            get {
                // Read from the config on every get rather than cached.
                return Client.Mobile.Config.ClientConfig.Theme;
            }
        }
        
        public HelpMobilePrint() {
            this.InitializeComponent();
            // Makes XAML binding paths such as Ui resolve against this page instance.
            this.BindingContext = this;
        }
    }
}
