using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile;
using Cloud;
using LightInject;
using Microsoft.AspNetCore.Builder;
using PCLAppConfig;
using Phone;
using Talmevio.Contracts;
using Talmevio.Network.Messaging.Messages;
using Xunit;

namespace Talmevio.Tests.Phone
{
    /// <summary>
    /// The cloud stand-in on a free port and the phone stand-in running the app against it, as a
    /// person runs them. One for all phone tests: Xamarin.Forms keeps its platform in static state.
    /// </summary>
    public sealed class PhoneFixture : IAsyncLifetime
    {
        public WebApplication Cloud { get; private set; }

        public PhoneHost Phone { get; private set; }

        public StringWriter Output { get; } = new StringWriter();

        public T CloudService<T>() => (T)Cloud.Services.GetService(typeof(T));

        public async Task InitializeAsync()
        {
            Cloud = CloudHost.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await Cloud.StartAsync();
            var address = new Uri(Cloud.Urls.First()).Authority;
            ConfigurationManager.Initialise(PCLAppConfig.FileSystemStream.PortableStream.Current);
            foreach (var key in ConfigurationManager.AppSettings.AllKeys)
            {
                ConfigurationManager.AppSettings[key] = ConfigurationManager.AppSettings[key].Replace("127.0.0.1:5080", address);
            }

            Snackbar.UndoTime = TimeSpan.FromSeconds(2);
            var preferences = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            Phone = new PhoneHost(new PhoneSettings { User = "anna@contoso.test", PreferencesFile = preferences }, Output);
            await Phone.StartAsync();
        }

        public async Task<string> Screen()
        {
            string text = null;
            await Phone.MainThread.InvokeAsync(() => text = Phone.Screen.Render());
            return text;
        }

        public async Task<string> Do(string command)
        {
            await Phone.ExecuteAsync(command);
            return await Screen();
        }

        /// <summary>
        /// The screen once it shows the text, within a few seconds.
        /// </summary>
        public async Task<string> WaitFor(string text, int seconds = 15)
        {
            var screen = "";
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; await Task.Delay(100))
            {
                screen = await Screen();
                if (screen.Contains(text)) return screen;
            }

            throw new Xunit.Sdk.XunitException($"'{text}' did not show on the screen:\n{screen}\n{Output}");
        }

        /// <summary>
        /// Taps the first thing on the screen whose line holds the text.
        /// </summary>
        public async Task<string> Tap(string text)
        {
            var line = (await WaitFor(text)).Split('\n').First(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\d+\)"));
            return await Do(Regex.Match(line, @"\d+").Value);
        }

        /// <summary>
        /// A job's status change from the cloud, handed to the app's status action as its
        /// subscriber does.
        /// </summary>
        public async Task SendStatusAsync(string jobId, string originalJobId, DisplayPrintJobStatus status)
        {
            var action = App.Container.GetInstance<PrintJobStatusChangedAction>();
            action.SetProperties(originalJobId == null
                ? PrintJobStatusChangedAction.CreatePayload(jobId, "t-contoso", (int)status)
                : PrintJobStatusChangedAction.CreatePayload(jobId, originalJobId, "t-contoso", (int)status));
            await action.ExecuteAsync(CancellationToken.None);
        }

        public async Task DisposeAsync()
        {
            await Cloud.StopAsync();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
