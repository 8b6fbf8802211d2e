/*
 * Account screen view model: version, user name, email, thumbnail, login state and login button
 * colors, plus commands to sign in, sign out and send a message.
 */
using System.Threading.Tasks;
using Client.Mobile.Models;
using Client.Mobile.Ui;
using Xamarin.Forms;

namespace Client.Mobile.ViewModels
{
    public interface IAccountViewModel : ICollectionBaseViewModel<AccountInfo>, IBaseViewModel
    {
        string Version { get; set; }
        string DisplayName { get; set; }
        string Email { get; set; }
        bool LoggedIn { get; set; }
        ImageSource ThumbnailSource { get; set; }
        
        string Title { get; }
        string LoginButtonTextColor { get; }
        string LoginButtonBackgroundColor { get; }
        string LoginButtonBorderColor { get; }
        bool LoggedOut { get; }
        

        Task SignIn();
        void SignOut();
        Task SendMessage();
    }
}
