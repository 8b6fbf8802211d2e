/*
 * Exercises the scan tab (tab 1). Scan sends a picture file to the camera and waits for the page
 * it should lead to, either a printer's release page or the scanner again with a toast. Tests tap
 * rows and action buttons on that page and send status changes through the fixture. They then
 * check the screen, the output toasts, the cloud store under its Gate, or the release view model
 * that ReleaseModel takes from the page. DisposeAsync closes any open alert and goes back to the
 * scanner and then the account tab, so the next test in the shared collection starts from a known
 * screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Client.Mobile.Resources;
using Client.Mobile.ViewModels;
using Client.Mobile.Views;
using Cloud.Data;
using Talmevio.Contracts;
using Xamarin.Forms;
using Xunit;

namespace Talmevio.Tests.Phone
{
    /// <summary>
    /// Scanning a printer's QR code and releasing jobs at it. Releases only job-c01 and job-c07,
    /// at dev-contoso-3b.
    /// </summary>
    [Collection("phone")]
    public class ReleaseTests : IAsyncLifetime
    {
        private readonly PhoneFixture _phone;

        public ReleaseTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Nothing to prepare. Each test scans for itself.
        /// </summary>
        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Back to the scanner, then to the account tab, with no alert open.
        /// </summary>
        public async Task DisposeAsync()
        {
            var screen = await _phone.Screen();
            // "!! " marks an open alert, and "ok" dismisses it.
            if (screen.Contains("!! ")) screen = await _phone.Do("ok");
            // Tab 1 shows either "Scan QR" or its icon while the scanner is on top. Otherwise a
            // release page is pushed, and "back" pops it.
            if (!Regex.IsMatch(screen, @"1:(Scan QR|qr\.png)"))
            {
                await _phone.Do("back");
                await _phone.WaitFor("1:Scan QR");
            }

            await _phone.Do("tab 2");
            await _phone.WaitFor("2:Account*");
        }

        [Fact]
        public async Task ScannedTemporaryIdOpensTheReleasePageWithTheUsersJobsForThatDevice()
        {
            // The page title is the printer's name, reached here through the printer's temporary
            // ID.
            var screen = await Scan("qr-3b-temporary.png", "# Floor 3 MFP");

            // Quarterly report is listed there ready, or as its kept copy once released with keep.
            Assert.Matches(@"Quarterly report\.pdf \| (READY TO PRINT|KEPT, READY)", screen);
            // Only jobs listed for this device appear, so Budget 2025.pdf is absent.
            Assert.DoesNotContain("Budget 2025.pdf", screen);
        }

        [Theory]
        [InlineData("qr-lab.png", "You have no print jobs for this printer.")]
        [InlineData("qr-board.png", "You do not have access to the printer Boardroom MFP.")]
        [InlineData("qr-unknown.png", "Printer not found.")]
        public async Task RefusedCodeShowsWhyAndScanningResumes(string picture, string alert)
        {
            int seen;
            // Output offset before the scan, so earlier toasts with the same text can't satisfy
            // the wait.
            lock (_phone.Output) seen = _phone.Output.ToString().Length;

            // A refused code sends the camera back to scanning, so the wait is only for the camera
            // line.
            await Scan(picture, "[camera: scanning");

            // Polls the new output every 100 ms for up to 15 s until the toast is written.
            for (var end = DateTime.UtcNow.AddSeconds(15); !Toasts(seen).Contains(alert) && DateTime.UtcNow < end; await Task.Delay(100))
            {
            }

            Assert.Contains("[toast] " + alert, Toasts(seen));
            // The scanner page is back, and it is still scanning.
            var screen = await _phone.WaitFor("# Scan QR");
            Assert.Contains("[camera: scanning, use scan FILE.png]", screen);
        }

        [Theory]
        [InlineData("job-c07", "Invoice 1234.pdf | KEPT, READY", "[Printer]", false)]
        [InlineData("job-c01", "Quarterly report.pdf | READY TO PRINT", "[JobPrintAndKeep]", true)]
        public async Task ReleasedRowGoesToPrintedAndCanNoLongerBeSelected(string jobId, string row, string button, bool keep)
        {
            // The job name is the row text before its first " | ".
            var name = row.Split(" | ")[0];
            await Scan("qr-3b-temporary.png", row);
            // Tapping the row selects it and shows the action bar. [Printer] releases the kept
            // copy as it is, and [JobPrintAndKeep] releases the job and keeps a copy.
            await _phone.Tap(row);
            await _phone.Tap(button);

            await _phone.WaitFor(name + " | PRINTED");
            if (keep)
            {
                // The kept copy's row sits under its job, with its own status.
                var screen = await _phone.WaitFor(name + " | KEPT, READY");
                // The kept copy's row is indented by at least one whitespace before its number and
                // sits on a line of its own.
                Assert.Matches(@"\n\s+\d+\) \S+ \| " + Regex.Escape(name) + @" \| KEPT, READY", screen);
            }

            var store = _phone.CloudService<CloudStore>();
            lock (store.Gate)
            {
                // The released job is Printed in the cloud. A KeptReady copy pointing back to it
                // exists only when keep was chosen.
                Assert.Equal(DisplayPrintJobStatus.Printed, store.Jobs.Single(job => job.Id == jobId).DisplayStatus);
                Assert.Equal(keep, store.Jobs.Any(job => job.OriginalId == jobId && job.DisplayStatus == DisplayPrintJobStatus.KeptReady));
            }

            // Only a PrintReady or KeptReady row can be selected: the action bar stays hidden.
            Assert.DoesNotContain("[Printer]", await _phone.Tap(name + " | PRINTED"));
        }

        [Fact]
        public async Task StatusChangeOfARowHiddenByTheSearchShowsOnceTheSearchIsCleared()
        {
            await Scan("qr-3b-temporary.png", "# Floor 3 MFP");
            // The first job of the page's view model, whatever the cloud's data currently holds.
            var job = ReleaseModel().Jobs.First();
            var search = Regex.Match(await _phone.Tap("[search.png]"), @"(\d+)\) search:").Groups[1].Value;
            // A search text that matches nothing hides the row before its status changes.
            Assert.DoesNotContain(job.JobName, await _phone.Do($"type {search} no such job"));

            await _phone.SendStatusAsync(job.Id, null, DisplayPrintJobStatus.Failed);
            // Typing with no text clears the search, and the row shows the status that arrived
            // while it was hidden.
            Assert.Contains(job.JobName + " | FAILED", await _phone.Do($"type {search}"));
        }

        [Fact]
        public async Task KeptCopyArrivingWhileAnotherCopysStatusChangesIsAddedWithoutAnError()
        {
            await Scan("qr-3b-temporary.png", "# Floor 3 MFP");
            var job = ReleaseModel().Jobs.First();
            // A first kept copy arrives for the job and must show as its own row before the race
            // below.
            await _phone.SendStatusAsync("copy-1-" + job.Id, job.Id, DisplayPrintJobStatus.KeptReady);
            await _phone.WaitFor(job.JobName + " | KEPT, READY\n");

            // Console output is captured here, where the "[app error]" lines are looked for.
            var console = Console.Out;
            var errors = new StringWriter();
            Console.SetOut(errors);
            try
            {
                // copy-1 changes status while copy-2 arrives, so the job's copy list is updated
                // and added to at once.
                await _phone.SendStatusAsync("copy-1-" + job.Id, job.Id, DisplayPrintJobStatus.Printing);
                await _phone.SendStatusAsync("copy-2-" + job.Id, job.Id, DisplayPrintJobStatus.KeptReady);
                await _phone.WaitFor(job.JobName + " | PRINTING\n");
                // Gives late errors a second to reach the captured console.
                await Task.Delay(1000);
            }
            finally
            {
                // The console is put back even if a wait fails.
                Console.SetOut(console);
            }

            // Both copies are on the job in arrival order, each with its latest status.
            Assert.Equal(new[] { DisplayPrintJobStatus.Printing, DisplayPrintJobStatus.KeptReady }, job.PrintAndKeepJobs.Select(copy => copy.JobStatus));
            Assert.DoesNotContain("[app error]", errors.ToString());
        }

        [Fact]
        public async Task ExpiredPageShowsTheAlertThenRunsItsActionUnlessCancelledFirst()
        {
            var config = new AlertConfig { Title = StringResources.PageExpiredTitle, Message = StringResources.PrintJobPageExpiredMessage, OkText = StringResources.AlertOkButton };
            // A controller started with 300 ms and cancelled at once, so its action and alert must
            // never happen.
            var cancelled = new ViewExpirationController(config);
            var cancelledRan = false;
            cancelled.Start(TimeSpan.FromMilliseconds(300), () => cancelledRan = true);
            cancelled.Cancel();

            var expired = new ViewExpirationController(config);
            var ran = new TaskCompletionSource<bool>();
            // A controller left to expire. Its action completes the task only after the alert is
            // answered.
            expired.Start(TimeSpan.FromMilliseconds(300), () => ran.SetResult(true));

            await _phone.WaitFor("!! Page expired");
            // Another 300 ms with the alert still open: the action has not run.
            await Task.Delay(300);
            Assert.False(ran.Task.IsCompleted);
            // Only one expiry alert shows, so the cancelled controller showed none.
            Assert.Single(Regex.Matches(await _phone.Screen(), "!! Page expired"));

            await _phone.Do("ok");
            // Answering "ok" runs the action within five seconds.
            Assert.True(await ran.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.False(cancelledRan);
        }

        private async Task<string> Scan(string picture, string shows)
        {
            await _phone.Do("tab 1");
            await _phone.WaitFor("[camera: scanning");
            // Pictures are read from the data folder next to the test assembly.
            await _phone.Do("scan " + Path.Combine(AppContext.BaseDirectory, "data", picture));
            // Returns the screen once the expected text shows.
            return await _phone.WaitFor(shows);
        }

        private static IReleaseJobsViewModel ReleaseModel()
            => (IReleaseJobsViewModel)((NavigationPage)((TabbedPage)Application.Current.MainPage).Children[1]).CurrentPage.BindingContext;

        private string Toasts(int from)
        {
            // Output written since the given offset, read under the writer's lock.
            lock (_phone.Output) return _phone.Output.ToString().Substring(from);
        }
    }
}
