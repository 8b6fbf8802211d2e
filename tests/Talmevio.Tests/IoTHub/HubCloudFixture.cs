using System;
using System.Linq;
using System.Threading.Tasks;
using Cloud;
using Cloud.Hub;
using Microsoft.AspNetCore.Builder;
using Talmevio.Network.Messaging.IoTHub;
using Xunit;

namespace Talmevio.Tests.IoTHub
{
    /// <summary>
    /// The cloud stand-in started in-process on a free port, and the hub settings that reach it.
    /// </summary>
    public sealed class HubCloudFixture : IAsyncLifetime
    {
        public WebApplication App { get; private set; }

        public AzureIoTHubConfig Config { get; private set; }

        /// <summary>
        /// host:port of the hub, as a device is given it.
        /// </summary>
        public string HostName { get; private set; }

        public async Task InitializeAsync()
        {
            App = CloudHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            HostName = new Uri(App.Urls.First()).Authority;
            Config = new AzureIoTHubConfig { NotificationConnectionString = App.GetIoTHubConnectionString() };
        }

        public async Task DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }
    }
}
