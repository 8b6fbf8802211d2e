/*
 * Device list view model: it reuses the collection base with a device message-handler factory and
 * adds a single access check against the server.
 */
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Authentication;
using Client.Mobile.Models;

namespace Client.Mobile.ViewModels
{
    public class DevicesViewModel : CollectionBaseViewModel<UniqueDevice>, IDevicesViewModel
    {
        public DevicesViewModel(ITokenAccessor<UserTokenAccessor> userTokenAccessor, IMessageHandlerFactory<UniqueDevice> deviceServiceFactory) 

            : base(userTokenAccessor, deviceServiceFactory)
        {
            
        }

        public async Task<bool> UserHasAccess(string deviceId)
        {
            // Sends a GET to device/userhasaccess/{deviceId}, reads the response as a bool, and
            // cannot be cancelled.
            return await AuthWebClient.GetAsync<bool>($"device/userhasaccess/{deviceId}", CancellationToken.None);
        }
    }
}
