/*
 * UI tests that drive the running phone app through PhoneFixture, which takes text commands such
 * as tab, back, sleep, resume and ok, taps on labels, and returns the screen as text. WaitFor
 * waits until the given text appears. Every test shares the one app, so each puts things back in
 * finally: the user signed in again, the real authenticator restored, or the Account tab shown.
 * Sign-ins are counted from the fixture's Output log.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile;
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Messages;
using Client.Mobile.Models;
using Client.Mobile.ViewModels;
using LightInject;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace Talmevio.Tests.Phone
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, so these UI steps never
    /// interleave with other phone tests.
    /// </summary>
    [Collection("phone")]
    public class AccountTests
    {
        private readonly PhoneFixture _phone;

        public AccountTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        [Fact]
        public async Task ShowsTheSignedInUserAndSignsInAgainAfterSignOut()
        {
            await _phone.Do("tab 2");
            var screen = await _phone.WaitFor("Anna Lindqvist");
            Assert.Contains("[picture: photo]", screen);
            Assert.Contains(ClientConfig.ApplicationName, screen);

            // Account is the third tab, index 2, which is also what "tab 2" opens.
            var model = (IAccountViewModel)((NavigationPage)((TabbedPage)_phone.Phone.App.MainPage).Children[2]).RootPage.BindingContext;
            // Concurrent queues, because property changes may be raised off the test's thread.
            var shown = new ConcurrentQueue<string>();
            var buttonColours = new ConcurrentQueue<string>();
            void Record(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(model.DisplayName)) shown.Enqueue(model.DisplayName);
                if (e.PropertyName == nameof(model.LoginButtonBackgroundColor)) buttonColours.Enqueue(model.LoginButtonBackgroundColor);
            }

            var stopped = false;
            // Sign-in count before signing out; the sign-in after resume must raise it.
            var signIns = SignIns();
            model.PropertyChanged += Record;
            // Signing out must send StopLongRunningTaskMessage.
            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(this, nameof(StopLongRunningTaskMessage), _ => stopped = true);
            try
            {
                await _phone.Tap("<Sign out>");
                // Polls up to 150 × 100 ms, 15 seconds, until both the name and the button colour
                // have changed twice.
                for (var i = 0; i < 150 && (shown.Count < 2 || buttonColours.Count < 2); i++) await Task.Delay(100);
            }
            finally
            {
                // Handlers are removed in finally, so later tests don't record into this one.
                model.PropertyChanged -= Record;
                MessagingCenter.Unsubscribe<StopLongRunningTaskMessage>(this, nameof(StopLongRunningTaskMessage));
                // The user brings the app back to the front, which starts the background task again.
                await _phone.Do("sleep");
                await _phone.Do("resume");
            }

            Assert.True(stopped);
            // The name is cleared on sign-out and comes back after the sign-in that follows.
            Assert.Equal(new[] { "", "Anna Lindqvist" }, shown.ToArray());
            // The login button turns white when signed out and blue again once signed in.
            Assert.Equal(new[] { "#FFFFFF", "#1E88E5" }, buttonColours.ToArray());
            Assert.True(SignIns() > signIns);
            await _phone.WaitFor("Anna Lindqvist");
        }

        [Theory]
        [InlineData("subscription-users-exceeded", "Access denied", "No user license available")]
        [InlineData("subscription-expired", "Subscription expired", "Your subscription has expired")]
        public async Task ASignInRefusedWith402ClearsTheSignInAndTellsWhy(string serverMessage, string title, string message)
        {
            // The app's own authenticator is kept so finally can put it back for later tests.
            var phoneAuthenticator = DependencyService.Get<IAuthenticator>();
            var refusing = new RefusingAuthenticator(new HttpClientException(HttpStatusCode.PaymentRequired, serverMessage));
            DependencyService.RegisterSingleton<IAuthenticator>(refusing);
            try
            {
                // Not awaited yet: the sign-in is awaited only after the refusal alert is
                // dismissed below.
                var signIn = App.Container.GetInstance<IAccountViewModel>().SignIn();
                var screen = await _phone.WaitFor($"!! {title}: {message}");
                // Exactly one alert, so the refusal is reported once.
                Assert.Single(Regex.Matches(screen, "!! "));
                await _phone.Do("ok");
                await signIn;
            }
            finally
            {
                DependencyService.RegisterSingleton(phoneAuthenticator);
                // If the test stopped before "ok", the alert is still open and is dismissed here.
                if ((await _phone.Screen()).Contains("!! ")) await _phone.Do("ok");
            }

            // A refusal with 402 clears the sign-in for the auth resource exactly once.
            Assert.Equal(new[] { ClientConfig.AuthResourceUri }, refusing.Cleared);
        }

        [Fact]
        public async Task TenantTokensAreFetchedAgainAfterAnInteractiveSignInOnly()
        {
            var accessor = (XamarinUserTokenAccessor)App.Container.GetInstance<ITokenAccessor<UserTokenAccessor>>();
            var token = await accessor.AcquireTokenAsync(CancellationToken.None);

            // A second request returns the cached token.
            Assert.Equal(token, await accessor.AcquireTokenAsync(CancellationToken.None));
            // Clearing forces the next request through a new interactive sign-in, which yields a
            // different token.
            accessor.ClearAuthentication();
            var fresh = await accessor.AcquireTokenAsync(CancellationToken.None);

            Assert.NotNull(fresh);
            Assert.NotEqual(token, fresh);
        }

        [Fact]
        public async Task LicencesAreListedByTitleAndOpenTheirDetailsAndLinks()
        {
            List<License> shipped;
            // The shipped list comes from the app's embedded resource, the same data the screen
            // lists.
            using (var reader = new StreamReader(typeof(App).Assembly.GetManifestResourceStream("Client.Mobile.licenses.json")))
            {
                shipped = JsonConvert.DeserializeObject<List<License>>(reader.ReadToEnd());
            }

            await _phone.Do("tab 2");
            try
            {
                await _phone.Tap("Third-party licenses");
                var screen = await _phone.WaitFor("# Third-party licenses");
                // Rows appear as "N) title"; the screen must list every shipped title, sorted.
                var rows = Regex.Matches(screen, @"^\d+\) (.+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.Trim());
                Assert.Equal(shipped.Select(l => l.Title).OrderBy(t => t), rows);

                var forms = shipped.Single(l => l.Title == "Xamarin.Forms");
                await _phone.Tap(forms.Title);
                screen = await _phone.WaitFor($"{forms.Title} {forms.Version}");
                Assert.Contains(forms.Description, screen);
                Assert.Contains(forms.LicenseUrl, screen);
                Assert.Contains(forms.Id, screen);

                await _phone.Tap(forms.ProjectUrl);
                // Output is read under its lock, as in SignIns.
                lock (_phone.Output) Assert.Contains($"[browser] {forms.ProjectUrl}", _phone.Output.ToString());
            }
            finally
            {
                await BackToAccount();
            }
        }

        [Fact]
        public async Task HelpGuideOpensItsPageAndLinksToTheReleaseGuide()
        {
            await _phone.Do("tab 2");
            try
            {
                await _phone.Tap("<Help>");
                await _phone.WaitFor("# Help");
                await _phone.Tap("View and delete print jobs");
                await _phone.WaitFor("See your waiting print jobs and delete the ones you no longer need.");
                // The footer note links to the release guide.
                await _phone.Tap("tap here for the release guide");
                await _phone.WaitFor("Print your waiting jobs at a printer you have access to.");
            }
            finally
            {
                await BackToAccount();
            }
        }

        private int SignIns()
        {
            lock (_phone.Output) return Regex.Matches(_phone.Output.ToString(), Regex.Escape($"signs in to {ClientConfig.AuthResourceUri}")).Count;
        }

        private async Task BackToAccount()
        {
            // Presses back up to five times, 100 ms apart, until tab 2 shows the Account page.
            for (var i = 0; i < 5 && !(await _phone.Do("tab 2")).Contains("# Account"); i++)
            {
                await _phone.Do("back");
                await Task.Delay(100);
            }

            await _phone.WaitFor("# Account");
        }

        /// <summary>
        /// A sign-in the server refuses with the given error.
        /// </summary>
        private sealed class RefusingAuthenticator : IAuthenticator
        {
            private readonly Exception _refusal;

            public RefusingAuthenticator(Exception refusal)
            {
                _refusal = refusal;
            }

            public List<string> Cleared { get; } = new List<string>();

            /// <summary>
            /// Every sign-in fails with the given exception, as a refused server response would.
            /// </summary>
            public Task<(AuthenticationResult, AuthenticationMethod)> AuthenticateAsync(string authority, string resource, string clientId, string returnUri)
                => Task.FromException<(AuthenticationResult, AuthenticationMethod)>(_refusal);

            public void ClearAuthentication(string resource) => Cleared.Add(resource);

            /// <summary>
            /// Never reports a sign-in in progress.
            /// </summary>
            public bool IsAuthenticating() => false;
        }
    }
}
