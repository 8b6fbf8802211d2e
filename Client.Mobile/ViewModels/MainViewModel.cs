/*
 * Exposes the configured application name as a read-only title and holds no other state.
 */
using Client.Mobile.Config;

namespace Client.Mobile.ViewModels
{
    public class MainViewModel : BaseViewModel, IMainViewModel 
    {
        public string Title => ClientConfig.ApplicationName;
        public MainViewModel()
        { }
    }
}
