// Stand-in for the phone's platform services that the app asks DependencyService for, and for the
// dialogs, camera permission and sign-in that a phone gives it. The sign-in runs through ADAL's own
// AuthenticationContext; only its HTTP handler is a stand-in, answering the token requests itself for
// the phone's configured user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Client.Mobile;
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Services;
using Client.Mobile.ViewModels;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Plugin.Permissions.Abstractions;

namespace Phone
{
    /// <summary>
    /// Signs in through ADAL: the first time for a resource with the device-code flow (the phone's
    /// interactive sign-in), afterwards silently from ADAL's token cache.
    /// </summary>
    public class Authenticator : IAuthenticator, Microsoft.IdentityModel.Clients.ActiveDirectory.IHttpClientFactory
    {
        private readonly PhoneHost _phone;
        private readonly TokenCache _tokenCache = new TokenCache();
        private int _running;

        public Authenticator(PhoneHost phone)
        {
            _phone = phone;
        }

        public async Task<(AuthenticationResult, AuthenticationMethod)> AuthenticateAsync(string authority, string resource, string clientId, string returnUri)
        {
            Interlocked.Increment(ref _running);
            try
            {
                var context = new AuthenticationContext(authority, false, _tokenCache, this);
                if (_tokenCache.ReadItems().Any(item => item.Resource == resource))
                {
                    return (await context.AcquireTokenSilentAsync(resource, clientId), AuthenticationMethod.SILENT);
                }

                var deviceCode = await context.AcquireDeviceCodeAsync(resource, clientId);
                _phone.Print($"[sign-in] {_phone.Settings.User} signs in to {resource}");
                return (await context.AcquireTokenByDeviceCodeAsync(deviceCode), AuthenticationMethod.INTERACTIVE);
            }
            finally
            {
                Interlocked.Decrement(ref _running);
            }
        }

        public void ClearAuthentication(string resource)
        {
            foreach (var item in _tokenCache.ReadItems().Where(item => item.Resource == resource).ToList())
            {
                _tokenCache.DeleteItem(item);
            }
        }

        public bool IsAuthenticating() => _running > 0;

        public HttpClient GetHttpClient() => new HttpClient(new SignInHandler(_phone.Settings.User));
    }

    /// <summary>
    /// The directory's sign-in, as a plain stand-in: answers the device-code and token requests for
    /// the configured user with unsigned tokens that name the user and the resource.
    /// </summary>
    public class SignInHandler : HttpMessageHandler
    {
        private readonly string _user;

        public SignInHandler(string user)
        {
            _user = user;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var form = (await request.Content.ReadAsStringAsync(cancellationToken)).Split('&')
                .Select(p => p.Split('='))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
            string json;
            if (request.RequestUri.AbsolutePath.EndsWith("/oauth2/devicecode"))
            {
                // A real device-code endpoint issues a code the user must enter at the
                // verification address before any token is given; in this stub nobody has to enter
                // it.
                json = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    user_code = "PHONE",
                    device_code = Guid.NewGuid().ToString(),
                    verification_url = request.RequestUri.GetLeftPart(UriPartial.Authority),
                    expires_in = 900,
                    interval = 1,
                    message = "Signed in on the phone"
                });
            }
            else
            {
                // Every request other than the device-code one gets a fresh token for the
                // configured user at once with status 200, whatever its grant type, device code or
                // refresh token. The directory's real token endpoint checks the grant and answers
                // authorization_pending until the user has signed in.
                json = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    token_type = "Bearer",
                    access_token = Jwt(new { upn = _user, aud = form["resource"] }),
                    id_token = Jwt(new { upn = _user, unique_name = _user, oid = _user, tid = "directory", aud = form["client_id"] }),
                    refresh_token = Guid.NewGuid().ToString(),
                    resource = form["resource"],
                    expires_in = 3600
                });
            }

            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        }

        private static string Jwt(object payload)
        {
            string Encode(object part) => Convert.ToBase64String(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(part)))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Encode(new { alg = "none", typ = "JWT" }) + "." + Encode(payload) + ".";
        }
    }

    /// <summary>
    /// The undo bar shown after jobs are deleted: undo within a few seconds puts them back where
    /// they were, else the jobs are deleted in the cloud.
    /// </summary>
    public class Snackbar : ISnackbar
    {
        public static TimeSpan UndoTime = TimeSpan.FromSeconds(5);
        private readonly PhoneHost _phone;
        private Action _undo;

        public Snackbar(PhoneHost phone)
        {
            _phone = phone;
        }

        public void ShowUndo(JobsViewModel model)
        {
            _phone.Print($"[snackbar] {model.PendingDeleteItems.Count} job(s) deleted - type undo to bring them back");
            var undone = false;
            _undo = () =>
            {
                undone = true;
                foreach (var pending in model.PendingDeleteItems.OrderBy(p => p.Key))
                {
                    model.Items.Insert(Math.Min(pending.Key, model.Items.Count), pending.Value);
                }

                model.PendingDeleteItems.Clear();
                model.PendingDelete = false;
            };
            Xamarin.Forms.Device.StartTimer(UndoTime, () =>
            {
                if (!undone)
                {
                    _undo = null;
                    DeleteAsync(model);
                }

                return false;
            });
        }

        public bool Undo()
        {
            var undo = _undo;
            _undo = null;
            undo?.Invoke();
            return undo != null;
        }

        private async void DeleteAsync(JobsViewModel model)
        {
            try
            {
                await model.DeleteJobsAsync();
            }
            finally
            {
                model.PendingDelete = false;
            }
        }
    }

    public class Toast : IMessage
    {
        private readonly PhoneHost _phone;

        public Toast(PhoneHost phone)
        {
            _phone = phone;
        }

        public void LongAlert(string message) => _phone.Print($"[toast] {message}");

        public void ShortAlert(string message) => _phone.Print($"[toast] {message}");
    }

    public class VersionService : IVersionService
    {
        private static Version Version => typeof(App).Assembly.GetName().Version;

        public string GetLongVersion() => Version.ToString();

        public string GetShortVersion() => Version.ToString(2);
    }

    public class ClosingService : IClosingService
    {
        public void CloseApplication() => Environment.Exit(0);
    }

    /// <summary>
    /// The phone has no on-screen keyboard to hide.
    /// </summary>
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
        }
    }

    public class Dialogs : IUserDialogs
    {
        private readonly PhoneHost _phone;

        public Dialogs(PhoneHost phone)
        {
            _phone = phone;
        }

        public Task AlertAsync(AlertConfig config) => _phone.ShowAlert(config.Title, config.Message, null, config.OkText);
    }

    /// <summary>
    /// The camera permission: unknown until the app asks, then answered by the phone's setting.
    /// </summary>
    public class Permissions : IPermissions
    {
        private readonly PhoneHost _phone;
        private PermissionStatus _camera = PermissionStatus.Unknown;

        public Permissions(PhoneHost phone)
        {
            _phone = phone;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(_camera);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            _camera = _phone.Settings.CameraPermission;
            _phone.Print($"[permission] camera: {_camera}");
            return Task.FromResult(permissions.ToDictionary(p => p, p => _camera));
        }
    }
}
