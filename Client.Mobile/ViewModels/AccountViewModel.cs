/*
 * Holds the account page state for the signed-in user. SignIn gets a token through the user token
 * accessor, then loads the profile and thumbnail from the graph endpoint at the same time and sets
 * the bound properties on the main thread. SignOut clears the authentication and resets the same
 * properties. SignIn and SignOut each set LoggedIn and LoggedOut to opposite values, and the login
 * button colours are derived from LoggedIn. Two web clients are built: one on the graph token for
 * the /me calls, and one on the user token with the configuration factory for the notification
 * call.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Models;
using Client.Mobile.Resources;
using Client.Mobile.Services;

namespace Client.Mobile.ViewModels
{
    public class AccountViewModel : CollectionBaseViewModel<AccountInfo>, IAccountViewModel
    {
        #region Constructor
        public AccountViewModel(
            ITokenAccessor<UserTokenAccessor> userTokenAccessor, 
            IMessageHandlerFactory<AccountInfo> accountMessageHandlerFactory,
            ITokenAccessor<GraphTokenAccessor> graphTokenAccessor,
            IMessageHandlerFactory<GraphApi> graphApiFactory,
            IMessageHandlerFactory<Configuration> factory)

            : base(userTokenAccessor, accountMessageHandlerFactory)
        {
            // This client is separate from the base AuthWebClient, which uses the account factory;
            // SendMessage relies on it.
            _authWebClient = new AuthWebClient(userTokenAccessor, factory);

            var versionService = DependencyService.Get<IVersionService>();
            // Writes the shared static ClientConfig.Version: the short version in production,
            // otherwise the long one.
            ClientConfig.Version = ClientConfig.IsProduction ? versionService.GetShortVersion() : versionService.GetLongVersion();
            // In production the page shows the short version; otherwise it shows the application
            // name, while ClientConfig still gets the long version.
            Version = ClientConfig.IsProduction ? ClientConfig.Version : ClientConfig.ApplicationName;

            // Kept so that a failed thumbnail fetch and ClearUserData both fall back to the same
            // image.
            _defaultThumbnail = ImageSource.FromFile(ClientConfig.Theme.IconAccount);

            ThumbnailSource = _defaultThumbnail;
            _graphApiClient = new AuthWebClient(graphTokenAccessor, graphApiFactory);
        }
        #endregion

        #region Properties     
        private string _displayName;

        private string _email;
        private bool _loggedIn;
        private string _version;
        /// <summary>
        /// Starts true while _loggedIn starts false, so the page opens in the signed-out state.
        /// </summary>
        private bool _loggedOut = true;
        private ImageSource _thumbSource;
        private readonly ImageSource _defaultThumbnail;

        private readonly AuthWebClient _graphApiClient;
        private readonly AuthWebClient _authWebClient;

        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        // Data bound to the UI
        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(ref _displayName, value);
        }

        // Data bound to the UI
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        

        public bool LoggedIn
        {
            get => _loggedIn;
            set
            {
                // The login button colours are computed from LoggedIn, so they change with it.
                if (SetProperty(ref _loggedIn, value))
                {
                    OnPropertyChanged(nameof(LoginButtonBackgroundColor));
                    OnPropertyChanged(nameof(LoginButtonBorderColor));
                    OnPropertyChanged(nameof(LoginButtonTextColor));
                }
            }
        }

        public bool LoggedOut
        {
            get => _loggedOut;
            set => SetProperty(ref _loggedOut, value);
        }

        public ImageSource ThumbnailSource
        {
            get => _thumbSource;
            set => SetProperty(ref _thumbSource, value);
        }

        /// <summary>
        /// When LoggedIn is true the button is blue with a blue border and white text; when it is
        /// false it is white with a dark gray border and text.
        /// </summary>
        public string LoginButtonBackgroundColor => LoggedIn ? Ui.ColorStringBlue : Ui.ColorStringWhite;

        public string LoginButtonBorderColor => LoggedIn ? Ui.ColorStringBlue : Ui.ColorStringDarkGray;

        public string LoginButtonTextColor => LoggedIn ? Ui.ColorStringWhite : Ui.ColorStringDarkGray;

        #endregion

        #region Methods
        /// <summary>
        /// Both requests start before anything is awaited, so they run at the same time.
        /// </summary>
        private async Task RefreshUserData()
        {
            try
            {
                var accountInfoTask = _graphApiClient.GetAsync<AccountInfo>("/me?api-version=1.6", System.Threading.CancellationToken.None);
                var thumbnailTask = FetchUserThumbnail();

                // WhenAll rethrows if the account request faults, which lands in the catch and
                // clears the fields; FetchUserThumbnail catches its own errors, so a failed
                // thumbnail does not.
                await Task.WhenAll(accountInfoTask, thumbnailTask);

                
                // Both tasks are already complete here, so the inner awaits return at once. The
                // properties are set on the main thread because they are bound to the UI.
                // BeginInvokeOnMainThread only queues the work, so RefreshUserData can return
                // before the values are set.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var ai = await accountInfoTask;
                    Email = ai.Email;
                    DisplayName = ai.DisplayName;

                    ThumbnailSource = await thumbnailTask;

                });
            }
            catch (Exception)
            {
                ClearUserData();
            }
        }

        private async Task<ImageSource> FetchUserThumbnail()
        {
            try
            {
                // The response body is read as a stream; any failure in the request or the read
                // returns the default thumbnail instead.
                var imageTask = _graphApiClient.GetAsync("/me/thumbnailPhoto/?api-version=1.6", System.Threading.CancellationToken.None);
                var stream = await (await imageTask).Content.ReadAsStreamAsync();
                return ImageSource.FromStream(() => stream);
            }
            catch (Exception)
            {
                return _defaultThumbnail;
            }
        }

        private void ClearUserData()
        {
            // Uses empty strings rather than null, and runs on the main thread like the other UI
            // updates.
            Device.BeginInvokeOnMainThread(() =>
            {
                Email = "";
                DisplayName = "";
                ThumbnailSource = _defaultThumbnail;
            });
        }

        public void SignOut()
        {
            // The cast throws InvalidCastException if the injected accessor is not a
            // XamarinUserTokenAccessor.
            var userTokenAccessor = (XamarinUserTokenAccessor)TokenAccessor;
            userTokenAccessor.ClearAuthentication();
            ClearUserData();
            Device.BeginInvokeOnMainThread(() =>
            {
                LoggedIn = false;
                LoggedOut = true;
            });
        }

        public async Task SignIn()
        {
            var userTokenAccessor = (XamarinUserTokenAccessor)TokenAccessor;
            // A null result means no token was obtained; the method then returns and leaves the
            // state unchanged.
            var result = await userTokenAccessor.AcquireTokenAsync(System.Threading.CancellationToken.None);
            if (result == null)
            {
                return;
            }
            // RefreshUserData handles its own failures, so the flags below change whenever a token
            // was obtained, even if the profile could not be loaded.
            await RefreshUserData();

            Device.BeginInvokeOnMainThread(() =>
            {
                LoggedIn = true;
                LoggedOut = false;
            });
        }

        public async Task SendMessage()
        {
            // Sends a GET to notification/helloclient/ with the device's MobileId, through the
            // configuration-factory client; the string response is discarded.
            await _authWebClient.GetAsync<string>($"notification/helloclient/{MobileIdentity.MobileId}", System.Threading.CancellationToken.None);
        }

        #endregion

        public string Title => StringResources.AccountPageTitle;
    }
}
