/*
 * Source of an access token and the scheme name for its Authorization header.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Client.Mobile.Authentication
{
    public interface ITokenAccessor
    {
        string AuthenticationScheme { get; }
        Task<string> AcquireTokenAsync(CancellationToken cancellationToken);
    }
}
