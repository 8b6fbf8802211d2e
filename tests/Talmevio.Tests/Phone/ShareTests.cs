/*
 * Exercises sharing a file to print. A temp file is handed to the app with the "share" command,
 * printers are tapped on the page that opens, and the confirmations, alerts and the cloud's stored
 * job are checked. Some tests build a page or view model themselves through the app's container
 * and main thread, putting in SigningIn for the authenticator or Answering for the printing
 * service. Each test deletes its temp file and ends back on the tabs, and the shared data it
 * changed is put back, so later tests in the collection start as before. The printer grouping test
 * works only on view models built from the container.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Client.Mobile.Abstractions;
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Models;
using Client.Mobile.ViewModels;
using Client.Mobile.Views;
using Cloud.Auth;
using Cloud.Data;
using Cloud.Services;
using LightInject;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Talmevio.Contracts;
using Xamarin.Forms;
using Xunit;
using MobileApp = Client.Mobile.App;

namespace Talmevio.Tests.Phone
{
    [Collection("phone")]
    public class ShareTests
    {
        /// <summary>
        /// A one-page PDF written as ASCII text. It is the shared file's content and is compared
        /// byte for byte with what the cloud stores.
        /// </summary>
        private static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n"
            + "2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]>>endobj\n"
            + "trailer<</Root 1 0 R>>\n%%EOF\n");

        private readonly PhoneFixture _phone;

        public ShareTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        [Fact]
        public async Task ASharedPdfSentToAPullPrinterIsReadyInTheCloudWithItsBytes()
        {
            // A unique name lets Single find this test's job among all jobs in the shared store.
            var name = $"share-{Guid.NewGuid():N}.pdf";
            var path = TempFile(name, Pdf);
            await _phone.WaitFor("tabs:");
            await _phone.Do($"share {path}");
            // The page shows the shared file under the PDF icon before the printers load.
            await _phone.WaitFor($"[FilePdf]\n{name}\n");
            var screen = await _phone.WaitFor("picker: Contoso Ltd");

            // Tapping a printer asks for confirmation, and answering "no" leaves the screen
            // exactly as it was.
            await _phone.Tap("[Printer] | Reception colour");
            await _phone.WaitFor("!! Confirm: Print on Reception colour?");
            Assert.Equal(screen, await _phone.Do("no"));

            await _phone.Tap("[PullPrinter] | Follow-Me");
            await _phone.Do("yes");
            await _phone.WaitFor($"!! Success: {name} was sent to Follow-Me.");
            // While the success alert is open, tapping another printer brings up no new
            // confirmation.
            Assert.DoesNotContain("Confirm", await _phone.Tap("[Printer] | Reception colour"));
            await _phone.Do("ok");
            await _phone.WaitFor("tabs:");

            var store = _phone.CloudService<CloudStore>();
            PrintJobData job;
            lock (store.Gate) job = store.Jobs.Single(j => j.JobName == name);
            // Waits up to 10 s for the cloud to mark the job ready.
            for (var i = 0; i < 100 && job.DisplayStatus != DisplayPrintJobStatus.Ready; i++) await Task.Delay(100);
            Assert.Equal(DisplayPrintJobStatus.Ready, job.DisplayStatus);
            Assert.Equal("prn-contoso-followme", job.Printer.Id);
            // The stored blob holds exactly the shared bytes.
            Assert.Equal(Pdf, await _phone.CloudService<JobBlobs>().ReadAsync(job.Id));

            // Leave the shared data as found: the job is aborted, so no list shows it.
            await _phone.CloudService<PrintingService>().AbortAsync(new Caller(store.FindUser("anna@contoso.test"), "t-contoso"), new[] { job.Id });
            File.Delete(path);
        }

        [Fact]
        public void PrintersAreGroupedAfterTheThreeLastUsedKeptAcrossRestartsAndReloads()
        {
            // Each call gets a view model from the container and adds the same four test printers,
            // two pull and two direct.
            PrintersViewModel Open()
            {
                var viewModel = (PrintersViewModel)MobileApp.Container.GetInstance<IPrintersViewModel>();
                foreach (var (id, type) in new[] { ("Alpha", PrinterType.Pull), ("Bravo", PrinterType.Direct), ("Charlie", PrinterType.Pull), ("Delta", PrinterType.Direct) })
                    viewModel.Items.Add(new UniquePrinter { Id = "test-" + id, Name = id, Type = type });
                return viewModel;
            }

            // Renders groups as "Group: names" joined by " / ", in the view model's order.
            string Groups(PrintersViewModel viewModel) => string.Join(" / ", viewModel.AllPrinters.Select(g => g.GroupName + ": " + string.Join(", ", g.Select(p => p.Name))));
            UniquePrinter Named(PrintersViewModel viewModel, string name) => viewModel.Items.Single(p => p.Name == name);

            var first = Open();
            // Before any use there is no recently used group: direct printers come first, then
            // pull printers.
            Assert.Equal("Direct printers: Bravo, Delta / Pull printers: Alpha, Charlie", Groups(first));
            // After uses of Alpha, Bravo, Charlie, Alpha and Delta, the most recent first gives
            // Delta, Alpha, Charlie, Bravo. Alpha counts once at its later use, and only three are
            // kept, so Bravo drops out.
            foreach (var name in new[] { "Alpha", "Bravo", "Charlie", "Alpha", "Delta" }) first.UpdateRecentlyUsedPrinters(Named(first, name));

            // A view model opened afterwards shows the same three, so the list outlives the view
            // model that recorded it.
            var restarted = Open();
            Assert.Equal("Recently used: Delta, Alpha, Charlie / Direct printers: Bravo, Delta / Pull printers: Alpha, Charlie", Groups(restarted));

            // A reload brings new printer objects; using the most recent one again keeps all three.
            var reloaded = Open();
            // Builds the groups before the printers are swapped.
            Groups(reloaded);
            // Each printer is replaced by an equal-named object from another view model.
            foreach (var printer in Open().Items.ToList())
            {
                reloaded.Items.Remove(Named(reloaded, printer.Name));
                reloaded.Items.Add(printer);
            }

            Groups(reloaded);
            // Using Delta again keeps all three recent printers, not only the new object.
            reloaded.UpdateRecentlyUsedPrinters(Named(reloaded, "Delta"));
            Assert.StartsWith("Recently used: Delta, Alpha, Charlie /", Groups(Open()));
        }

        [Fact]
        public async Task SearchFiltersThePrintersByNameAndCancelReturnsToTheTabs()
        {
            var path = TempFile($"search-{Guid.NewGuid():N}.pdf", Pdf);
            await _phone.WaitFor("tabs:");
            await _phone.Do($"share {path}");
            await _phone.WaitFor("[Printer] | Reception colour");
            var search = Regex.Match(await _phone.Tap("[search.png]"), @"(\d+)\) search:").Groups[1].Value;
            // Leading and trailing spaces and capitals still match "Finance secure".
            var screen = await _phone.Do($"type {search}  FIN ");
            // The direct group has no match, and its heading stays even when empty, right above
            // the pull heading.
            Assert.Contains("-- Direct printers --\n-- Pull printers --\n", screen);
            Assert.Contains("Finance secure", screen);
            Assert.DoesNotContain("Follow-Me", screen);

            // Cancel leaves the printer page and goes back to the tabs.
            await _phone.Tap("[Cancel]");
            await _phone.WaitFor("tabs:");
            File.Delete(path);
        }

        [Fact]
        public async Task AFileSharedWhileASignInFailsStillOpensThePrinters()
        {
            var path = TempFile($"signin-{Guid.NewGuid():N}.pdf", Pdf);
            await _phone.WaitFor("tabs:");
            // Keeps the phone's authenticator so the finally block can put it back.
            var phoneAuthenticator = DependencyService.Get<IAuthenticator>();
            // From here the app sees a sign-in as still running.
            DependencyService.RegisterSingleton<IAuthenticator>(new SigningIn(phoneAuthenticator));
            // The next sign-in is a directory user that the print service does not know.
            phoneAuthenticator.ClearAuthentication(ClientConfig.AuthResourceUri);
            _phone.Phone.Settings.User = "stranger@contoso.test";
            try
            {
                // The printer page still opens for the shared file.
                await _phone.Do($"share {path}");
                await _phone.WaitFor("# Select printer");
                await _phone.Tap("[Cancel]");
                await _phone.WaitFor("tabs:");
            }
            finally
            {
                // Puts back the phone's authenticator and drops the other user's sign-in, then
                // signs Anna in again, so later tests have her token.
                DependencyService.RegisterSingleton(phoneAuthenticator);
                phoneAuthenticator.ClearAuthentication(ClientConfig.AuthResourceUri);
                _phone.Phone.Settings.User = "anna@contoso.test";
                await MobileApp.Container.GetInstance<ITokenAccessor<UserTokenAccessor>>().AcquireTokenAsync(CancellationToken.None);
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(false, "!! Invalid document: The document could not be opened.")]
        [InlineData(true, "!! File too large: The file is too large to print. The maximum size is 20 MB.")]
        public async Task AnEmptyPathOrAFileOver20MbIsAlertedAndReturnsToTheTabs(bool large, string alert)
        {
            await _phone.WaitFor("tabs:");
            var path = "";
            if (large)
            {
                path = TempFile($"large-{Guid.NewGuid():N}.pdf", Pdf);
                // Sets the file to 20 × 1024 × 1024 + 1 = 20,971,521 bytes, one byte over the
                // limit.
                using (var file = File.OpenWrite(path)) file.SetLength(20 * 1024 * 1024 + 1);
                await _phone.Do($"share {path}");
            }
            else
            {
                // Opens the printer page directly with an empty path and name, on the main thread
                // because it changes the main page. When the page finishes, the main page goes
                // back to the tabs.
                await _phone.Phone.MainThread.InvokeAsync(() => MobileApp.OpenPrinterPage("", "", null, () => Application.Current.MainPage = MobileApp.GetMainPage()));
            }

            await _phone.WaitFor(alert);
            await _phone.Do("ok");
            // After "ok" the app is back on the tabs.
            await _phone.WaitFor("tabs:");
            if (large) File.Delete(path);
        }

        [Theory]
        [InlineData(HttpStatusCode.Unauthorized, "!! Sign-in problem: Your sign-in could not be verified.")]
        [InlineData(HttpStatusCode.Forbidden, "!! Service unavailable: The printing service is not available right now.")]
        [InlineData(HttpStatusCode.Conflict, "!! Conflict - 409: The print job could not be submitted.")]
        [InlineData(HttpStatusCode.OK, "!! Failed: The print job could not be submitted.")]
        public async Task AFailedSubmissionIsAlertedAndStaysOnThePrinters(HttpStatusCode status, string alert)
        {
            var path = TempFile($"failed-{Guid.NewGuid():N}.pdf", Pdf);
            await _phone.WaitFor("tabs:");
            // Builds the printer page on the main thread, with a release view model whose HTTP
            // calls go to Answering, so the submission gets the case's status.
            await _phone.Phone.MainThread.InvokeAsync(() =>
            {
                var container = MobileApp.Container;
                var tenants = container.GetInstance<IActiveTenantAccessor>();
                var page = new PrintersPage(container.GetInstance<IPrintersViewModel>(),
                    new ReleaseJobsViewModel(container.GetInstance<ITokenAccessor<UserTokenAccessor>>(), new Answering(status), tenants),
                    container.GetInstance<IDocumentsViewModel>(), tenants)
                {
                    FilePath = path,
                    JobName = Path.GetFileName(path),
                    MimeType = "application/pdf",
                    OnPageFinished = () => Application.Current.MainPage = MobileApp.GetMainPage()
                };
                Application.Current.MainPage = new NavigationPage(page);
            });

            await _phone.Tap("[PullPrinter] | Follow-Me");
            await _phone.Do("yes");
            await _phone.WaitFor(alert);
            // After "ok" the page stays on the printer list, with no further alert.
            var screen = await _phone.Do("ok");
            Assert.Contains("# Select printer", screen);
            Assert.DoesNotContain("!!", screen);

            await _phone.Tap("[Cancel]");
            await _phone.WaitFor("tabs:");
            File.Delete(path);
        }

        /// <summary>
        /// Writes the bytes to the temp folder under the given name and returns its full path. An
        /// existing file of that name is overwritten.
        /// </summary>
        private static string TempFile(string name, byte[] content)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// The phone's sign-in, reported as still running.
        /// </summary>
        private sealed class SigningIn : IAuthenticator
        {
            private readonly IAuthenticator _phone;

            public SigningIn(IAuthenticator phone)
            {
                _phone = phone;
            }

            /// <summary>
            /// Sign-ins and clearing pass through to the phone's authenticator. Only
            /// IsAuthenticating differs.
            /// </summary>
            public Task<(AuthenticationResult, AuthenticationMethod)> AuthenticateAsync(string authority, string resource, string clientId, string returnUri)
                => _phone.AuthenticateAsync(authority, resource, clientId, returnUri);

            public void ClearAuthentication(string resource) => _phone.ClearAuthentication(resource);

            /// <summary>
            /// Always reports a sign-in in progress.
            /// </summary>
            public bool IsAuthenticating() => true;
        }

        /// <summary>
        /// The printing service answering every call with one status (OK with a body that is no
        /// print job).
        /// </summary>
        private sealed class Answering : HttpMessageHandler, IMessageHandlerFactory<UniqueJob>
        {
            private readonly HttpStatusCode _status;

            public Answering(HttpStatusCode status)
            {
                _status = status;
            }

            /// <summary>
            /// No request leaves the process, because the factory hands back this handler and
            /// SendAsync answers every request itself.
            /// </summary>
            public string BaseUri => "http://127.0.0.1:9/printing/";

            public HttpMessageHandler GetMessageHandler() => this;

            /// <summary>
            /// Every request gets the same status with a text body. For OK, that body can't be read
            /// as a print job.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent("no print job") });
        }
    }
}
