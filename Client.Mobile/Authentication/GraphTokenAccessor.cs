/*
 * Base for Graph API token sources: subclasses supply the token, and the header scheme defaults to
 * Bearer.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Client.Mobile.Authentication
{
    public abstract class GraphTokenAccessor : ITokenAccessor<GraphTokenAccessor>
    {
        public abstract Task<string> AcquireTokenAsync(CancellationToken cancellationToken);
        public virtual string AuthenticationScheme => "Bearer";
    }
}
