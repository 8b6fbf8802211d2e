/*
 * Gets a Graph API access token by signing in through the platform authenticator with the Graph
 * resource from ClientConfig. Failures never escape: they are logged and yield a null token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Abstractions;
using Client.Mobile.Config;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Xamarin.Forms;

namespace Client.Mobile.Authentication
{
    public class XamarinGraphTokenAccessor : GraphTokenAccessor
    {
        private readonly IAuthenticator _authenticator;
       

        public XamarinGraphTokenAccessor()
        {
            // Resolved once, at construction, from the Xamarin.Forms DependencyService.
            _authenticator = DependencyService.Get<IAuthenticator>();
        }
        public override async Task<string> AcquireTokenAsync(CancellationToken cancellationToken)
        {
            var authResult = await AuthenticateGraphApi();
            // Null when sign-in failed, which AuthWebClient then rejects as a missing token.
            return authResult?.AccessToken;
        }
        
        private async Task<AuthenticationResult> AuthenticateGraphApi()
        {
            AuthenticationResult result = null;
             try
             {
                 (result, _) = await _authenticator
                     .AuthenticateAsync(
                         ClientConfig.CommonAuthority, 
                         ClientConfig.GraphResourceUri,
                         ClientConfig.ClientId,
                         ClientConfig.ReturnUri);
             }
             catch (Exception e)
             {
                 // Any sign-in error is only logged, and the result stays null.
                 Console.WriteLine(e.Message ?? "");
             }

             return result;
        }
    }
}
