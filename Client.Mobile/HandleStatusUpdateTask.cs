/*
 * Registers this device with the notification registry, then listens for IoT Hub messages until
 * cancelled. RunHandleStatusUpdate gets a mobile id, posts it to get a notification key, stores
 * that key on the shared mobile identity, and builds the registration for the subscriber. The
 * subscriber also receives RegisterClientInIoTHub as a callback that repeats the same post,
 * retrying on authentication errors, to build a fresh registration. Both paths write into
 * Services.MobileIdentity, so a registration carries whatever key the latest post returned.
 */
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Models;
using Talmevio.Network.Messaging.IoTHub;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Client.Mobile
{
    public class HandleStatusUpdateTask : IHandleStatusUpdateTask
    {
        private readonly AuthWebClient _authWebClient;

        public HandleStatusUpdateTask(ITokenAccessor<UserTokenAccessor> userTokenAccessor, IMessageHandlerFactory<Configuration> factory)
        {
            _authWebClient = new AuthWebClient(userTokenAccessor, factory);
        }

        public async Task RunHandleStatusUpdate(CancellationToken cancellationToken)
        {
            await Task.Run(async () =>
            {
                var mobileId = GetMobileId();
                // The post is given CancellationToken.None, so cancellation cannot interrupt it;
                // only Task.Run and the listener see cancellationToken.
                Services.MobileIdentity.NotificationKey = await _authWebClient.PostAsync<string>("notificationregistry/addmobileclient", mobileId, CancellationToken.None);
                var registration = new IoTHubRegistration
                {
                    ClientId = mobileId,
                    ClientKey = Services.MobileIdentity.NotificationKey,
                    NotificationHostname = ClientConfig.NotificationHostname
                };

                var loggerFactory = new LoggerFactory();
                
                // The subscriber is disposed once listening ends, whether it returns or throws.
                using (var subscriber = new IoTHubClientSubscriber(registration, RegisterClientInIoTHub, App.Container, loggerFactory))
                {
                    await subscriber.StartListeningAsync(cancellationToken);
                }
            }, cancellationToken);
        }

        private async Task<IoTHubRegistration> RegisterClientInIoTHub(string clientId, CancellationToken cancellationToken)
        {
            var mobileId = GetMobileId();

            // If cancellation is already requested, the loop is skipped and the key stored earlier
            // goes into the registration unchanged.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    Services.MobileIdentity.NotificationKey = await _authWebClient.PostAsync<string>("notificationregistry/addmobileclient", mobileId, CancellationToken.None);
                    break;
                }
                catch (AdalException)
                {
                    // Waits three seconds before the next attempt; cancellation during this wait
                    // throws rather than returning a registration.
                    await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken);
                }
            }

            return new IoTHubRegistration
            {
                ClientId = Services.MobileIdentity.MobileId,
                ClientKey = Services.MobileIdentity.NotificationKey,
                NotificationHostname = ClientConfig.NotificationHostname
            };
        }

        private async Task RegisterMobile(string mobileId)
        {
            Services.MobileIdentity.NotificationKey = await _authWebClient.PostAsync<string>("notificationregistry/addmobileclient", mobileId, CancellationToken.None);
        }

        private string GetMobileId()
        {
            var mobileId = Services.MobileIdentity.MobileId;
            // A GUID is made only when no id is stored yet, and it is saved so later calls reuse
            // it.
            if (string.IsNullOrEmpty(mobileId))
            {
                mobileId = Guid.NewGuid().ToString();
                Services.MobileIdentity.MobileId = mobileId;
            }

            return mobileId;
        }
    }
}
