/*
 * Drives the running phone app through a shared fixture and checks live job status and
 * notification delivery. InitializeAsync records the selected tab and makes sure the hub reports
 * the phone connected, waking the app with a sleep and resume if it is not. DisposeAsync returns
 * to that tab, so the tests can run in any order against one app. Each test pushes a change from a
 * cloud service or the hub. It then polls one of three things until a deadline: the rendered
 * screen text, the hub's connected-client list, or the count of greeting toasts in the fixture's
 * output.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Mobile.Services;
using Client.Mobile.ViewModels;
using Cloud.Auth;
using Cloud.Data;
using Cloud.Hub;
using Cloud.Services;
using Talmevio.Contracts;
using Talmevio.Network.Messaging.IoTHub;
using Xamarin.Forms;
using Xunit;

namespace Talmevio.Tests.Phone
{
    /// <summary>
    /// Live status from the cloud and its hello ping, through the app's background status task.
    /// Each test starts with the phone listening and ends on the tab it found.
    /// </summary>
    [Collection("phone")]
    public class StatusTests : IAsyncLifetime
    {
        private const string Greeting = "[toast] Hello Anna Lindqvist, this phone is connected.";
        private readonly PhoneFixture _phone;
        /// <summary>
        /// Index of the tab whose name ended in an asterisk when the test began, restored in
        /// DisposeAsync.
        /// </summary>
        private int _tab;

        public StatusTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Builds a new caller on each access, for the user found in the cloud store, so cloud
        /// services can be called as that user.
        /// </summary>
        private Caller Contoso => new Caller(_phone.CloudService<CloudStore>().FindUser("anna@contoso.test"), "t-contoso");

        public async Task InitializeAsync()
        {
            // The screen dump has a line starting "tabs: " whose names are separated by two
            // spaces, and the current tab ends with "*". For example, three names with only the
            // last marked give index 2.
            var tabs = (await _phone.WaitFor("*")).Split('\n').First(line => line.StartsWith("tabs: ")).Substring(6).Split("  ");
            _tab = Array.FindIndex(tabs, tab => tab.EndsWith("*"));
            // Another test may have signed out, which stops the task; waking the app starts it again.
            if (!await ConnectedAsync(true, 0))
            {
                await _phone.Do("sleep");
                await _phone.Do("resume");
            }

            // The earlier check used zero seconds and so returned after one query; this one allows
            // ten seconds.
            Assert.True(await ConnectedAsync(true, 10));
        }

        public Task DisposeAsync() => _phone.Do($"tab {_tab}");

        [Fact]
        public async Task StatusChangeInTheCloudReachesThePendingList()
        {
            await _phone.Do("tab 0");
            // Reads the ready count from the header before the release so the drop can be
            // compared.
            var ready = ReadyCount(await _phone.WaitFor("Budget 2025.pdf | READY |"));

            // Releasing the job from the cloud side should push PRINTING and then PRINTED to the
            // phone, lowering the ready count by one.
            _phone.CloudService<PrintingService>().Release(Contoso, new ReleaseRequest("dev-contoso-2a", new[] { "job-c03" }, false));

            await _phone.WaitFor("Budget 2025.pdf | PRINTING |");
            Assert.Equal(ready - 1, ReadyCount(await _phone.WaitFor("Budget 2025.pdf | PRINTED |")));
        }

        [Fact]
        public async Task OlderStatusThanTheShownOneIsIgnored()
        {
            await _phone.Do("tab 0");
            var before = await _phone.WaitFor("Budget 2025.pdf");

            // Sends a New status for a job already shown further along; the phone must keep the
            // later status.
            await _phone.SendStatusAsync("job-c03", null, DisplayPrintJobStatus.New);

            // An applied change shows within a few ticks; the row must stay as it was.
            for (var end = DateTime.UtcNow.AddSeconds(2); DateTime.UtcNow < end; await Task.Delay(100))
            {
                var after = await _phone.Screen();
                // Compares the row's status and the ready count on every sample for two seconds.
                Assert.Equal((BudgetStatus(before), ReadyCount(before)), (BudgetStatus(after), ReadyCount(after)));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task PhoneRegistersAgainWhenTheHubRefusesItsKeyOrForgetsIt(bool refuseKey)
        {
            var (hub, id, key) = (_phone.CloudService<IoTHubService>(), MobileIdentity.MobileId, MobileIdentity.NotificationKey);
            // A message first, so the phone's next call to the hub comes at once.
            hub.Send(id, new SendRequest(Encoding.UTF8.GetBytes("{}"), null));
            ((IDictionary)typeof(IoTHubService).GetField("_devices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hub)).Remove(id);
            if (refuseKey)
            {
                hub.AddDevice(id);
            }

            Assert.True(await ConnectedAsync(true, 10));
            // A changed key shows the phone registered again instead of reconnecting with its old
            // key.
            Assert.NotEqual(key, MobileIdentity.NotificationKey);
            var greetings = Greetings();
            await SendGreetingAsync();
            await WaitForGreetingsAsync(greetings + 1);
        }

        [Theory]
        [InlineData("sleep")]
        [InlineData("Sign out")]
        public async Task SleepOrSignOutStopsListeningAndWakingStartsIt(string stop)
        {
            if (stop == "sleep")
            {
                await _phone.Do("sleep");
            }
            else
            {
                await _phone.Do("tab 2");
                await _phone.Tap(stop);
                await _phone.WaitFor("Anna Lindqvist");
            }

            // Waits up to five seconds for the hub to stop listing the phone as connected.
            Assert.False(await ConnectedAsync(false, 5));
            var greetings = Greetings();
            await SendGreetingAsync();
            // Gives any stray delivery a second to show before checking that none arrived.
            await Task.Delay(1000);
            Assert.Equal(greetings, Greetings());

            // After sign-out the app is also put to sleep, so resume is what restarts listening in
            // both cases.
            if (stop != "sleep")
            {
                await _phone.Do("sleep");
            }

            await _phone.Do("resume");
            // Only one greeting was sent while stopped, so one more means it arrived after waking.
            await WaitForGreetingsAsync(greetings + 1);
        }

        /// <summary>
        /// Asks the cloud to greet this phone, as the account page's view model does (nothing in
        /// the UI calls it).
        /// </summary>
        private async Task SendGreetingAsync()
            => await (await OnMain(() => (IAccountViewModel)Root(2).BindingContext)).SendMessage();

        private async Task WaitForGreetingsAsync(int count)
        {
            // Polls every 100 ms for up to 15 seconds; asserting the exact count also fails on
            // extra greetings.
            for (var end = DateTime.UtcNow.AddSeconds(15); Greetings() < count && DateTime.UtcNow < end; await Task.Delay(100))
            {
            }

            Assert.Equal(count, Greetings());
        }

        private int Greetings()
        {
            // Locks the fixture's output object while counting literal, escaped matches of the
            // greeting.
            lock (_phone.Output) return Regex.Matches(_phone.Output.ToString(), Regex.Escape(Greeting)).Count;
        }

        /// <summary>
        /// Whether the hub counts the phone as connected, once it does as expected or the time is up.
        /// </summary>
        private async Task<bool> ConnectedAsync(bool expected, int seconds)
        {
            var registry = new IoTHubRegistry(new AzureIoTHubConfig { NotificationConnectionString = _phone.Cloud.GetIoTHubConnectionString() });
            // The loop queries at least once, so zero seconds means a single check.
            for (var end = DateTime.UtcNow.AddSeconds(seconds); ; await Task.Delay(100))
            {
                // The filter accepts every result, and a null mobile id is queried as an empty
                // string.
                var connected = (await registry.GetConnectedClients(new[] { MobileIdentity.MobileId ?? "" }, found => true)).Any();
                if (connected == expected || DateTime.UtcNow >= end) return connected;
            }
        }

        private async Task<T> OnMain<T>(Func<T> get)
        {
            var value = default(T);
            // Runs the getter on the app's main thread, storing the result in a local that is
            // returned after the await.
            await _phone.Phone.MainThread.InvokeAsync(() => value = get());
            return value;
        }

        /// <summary>
        /// Expects the main page to be a tabbed page whose children are navigation pages.
        /// </summary>
        private static Page Root(int tab) => ((NavigationPage)((TabbedPage)Application.Current.MainPage).Children[tab]).RootPage;

        /// <summary>
        /// Returns the text between the bars after the file name, or an empty string if the row is
        /// absent.
        /// </summary>
        private static string BudgetStatus(string screen) => Regex.Match(screen, @"Budget 2025\.pdf \| ([^|]+) \|").Groups[1].Value;

        private static int ReadyCount(string screen)
        {
            // Matches both "1 job ready" and "3 jobs ready"; a missing header counts as zero.
            var header = Regex.Match(screen, @"(\d+) jobs? ready");
            return header.Success ? int.Parse(header.Groups[1].Value) : 0;
        }
    }
}
