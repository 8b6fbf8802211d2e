/*
 * Produces the API token for the current tenant in two steps. It first signs in to Azure AD
 * through the platform authenticator, one sign-in at a time behind a semaphore. It then exchanges
 * that sign-in at mobileapp/registerlogin for one token per tenant, caches them for 30 minutes in
 * static fields and hands them to the tenant accessor. Each request returns the cached token whose
 * tenant id matches the current tenant.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Client.Mobile.Abstractions;
using Client.Mobile.Config;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Xamarin.Forms;

namespace Client.Mobile.Authentication
{
    public class XamarinUserTokenAccessor : UserTokenAccessor
    {
        private readonly IAuthenticator _authenticator;
        private readonly IMessageHandlerFactory _messageHandlerFactory;
        private readonly IActiveTenantAccessor _activeTenantAccessor;

        /// <summary>
        /// Allows one sign-in at a time per instance, while the token cache below is static and
        /// shared by all instances.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        private static TalmevioUserToken[] _currentTokens;
        /// <summary>
        /// MinValue makes the first successful sign-in always fetch tenant tokens.
        /// </summary>
        private static DateTime _currentTokensExpires = DateTime.MinValue;

        public XamarinUserTokenAccessor(
            IMessageHandlerFactory<Models.Configuration> messageHandlerFactory,
            IActiveTenantAccessor activeTenantAccessor)
        {
            _messageHandlerFactory = messageHandlerFactory;
            _activeTenantAccessor = activeTenantAccessor;
            _authenticator = DependencyService.Get<IAuthenticator>();
        }

        public override async Task<string> AcquireTokenAsync(CancellationToken cancellationToken)
        {
            var (authResult, authenticationMethod) = await Authenticate();

            if (authResult != null)
            {
                // Refetches on an interactive sign-in or an expired cache: with tokens fetched at
                // 10:00, a silent sign-in at 10:15 reuses them, one at 10:31 refetches, and an
                // interactive one at 10:05 refetches.
                if (authenticationMethod == AuthenticationMethod.INTERACTIVE || _currentTokensExpires < DateTime.UtcNow)
                {
                    var webApiClient = new WebApiClient(authResult.AccessToken, AuthenticationScheme, _messageHandlerFactory);
                    // The client is built with the AD access token and scheme; null data sends the
                    // POST with no body.
                    _currentTokens = await webApiClient.PostAsync<TalmevioUserToken[]>("mobileapp/registerlogin", null, CancellationToken.None);
                    _currentTokensExpires = DateTime.UtcNow.AddMinutes(30);
                    _activeTenantAccessor.SetTenants(_currentTokens);
                }
            }
            
            // Null when no tokens are cached or none matches the current tenant; a failed sign-in
            // still returns a previously cached token.
            return _currentTokens?.FirstOrDefault(t => t.TenantId == _activeTenantAccessor.CurrentTenantId)?.Token;
        }
        
        private async Task<(AuthenticationResult, AuthenticationMethod)> Authenticate()
        {
            try
            {
                // Held until any alert below is dismissed, so concurrent callers wait behind it.
                await _semaphore.WaitAsync();

                return await _authenticator
                    .AuthenticateAsync(
                        ClientConfig.CommonAuthority, 
                        ClientConfig.AuthResourceUri,
                        ClientConfig.ClientId,
                        ClientConfig.ReturnUri);
            }
            catch (HttpClientException e)
            {
                // Only 402 is handled, by clearing the resource's cached sign-in and alerting the
                // user; other statuses fall through silently.
                if (e.StatusCode.Equals(HttpStatusCode.PaymentRequired))
                {
                    _authenticator.ClearAuthentication(ClientConfig.AuthResourceUri);
                    // Compares the server message without the status prefix that Message adds.
                    if (e.MessageOriginal.Equals("subscription-users-exceeded"))
                    {
                        await UserDialogs.Instance.AlertAsync(new AlertConfig
                        {
                            Title = "Access denied",
                            Message = "No user license available. Please contact your administrator",
                            OkText = "Ok"
                        });
                        // Both 402 paths end with an empty result, and finally still releases the
                        // semaphore.
                        return default;
                    }
                    await UserDialogs.Instance.AlertAsync(new AlertConfig
                    {
                        Title = "Subscription expired",
                        Message = "Your subscription has expired",
                        OkText = "Ok"
                    });
                }
            }
            catch (Exception e)
            {
                // Any other error is only logged, and an empty result is returned.
                Console.WriteLine(e.Message ?? "");                
            }
            finally
            {
                _semaphore.Release();
            }

            return (default, default);
        }

        public void ClearAuthentication()
        {
            _authenticator.ClearAuthentication(ClientConfig.AuthResourceUri);
        }
     

        public bool IsAuthenticating()
        {
            return _authenticator.IsAuthenticating();
        }
    }

    /// <summary>
    /// One tenant entry from the registerlogin reply; Token is the value returned for that tenant.
    /// </summary>
    public class TalmevioUserToken
    {
        public string TenantId { get; set; }
        public string TenantName { get; set; }
        public string Token { get; set; }
    }
}
