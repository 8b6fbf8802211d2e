/*
 * Platform sign-in contract: returns a token result plus whether sign-in was silent or
 * interactive, clears a resource's sign-in, and reports whether sign-in is in progress.
 */
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace Client.Mobile.Abstractions
{
    public interface IAuthenticator
    {
        Task<(AuthenticationResult, Authentication.AuthenticationMethod)> AuthenticateAsync(string authority, string resource, string clientId, string returnUri);
        void ClearAuthentication(string resource);
        
        bool IsAuthenticating();
    }
}
