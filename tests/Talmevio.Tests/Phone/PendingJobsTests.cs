/*
 * Drives the app's jobs tab through the shared phone fixture and checks the rendered screen text,
 * whose numbered list rows are parsed by the Row pattern. Open puts the cloud store back to its
 * seed jobs, switches to tab 0 and reloads, so each test starts from the same list. Commands such
 * as "pick", "type", "tab" or a bare row number go through the fixture, and Until polls the screen
 * for up to 15 seconds while loads finish. Tests that change the tenant, the search or cloud data
 * put them back in finally blocks or by reloading. InitializeAsync records the active tab and
 * DisposeAsync returns to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Client.Mobile;
using Client.Mobile.Authentication;
using Client.Mobile.Config;
using Client.Mobile.Models;
using Client.Mobile.Resources;
using Client.Mobile.ViewModels;
using Cloud.Data;
using LightInject;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Talmevio.Contracts;
using Xunit;

namespace Talmevio.Tests.Phone
{
    /// <summary>
    /// Joining the "phone" collection shares the single PhoneFixture with the other phone test
    /// classes, and xUnit runs the tests of one collection one at a time.
    /// </summary>
    [Collection("phone")]
    public class PendingJobsTests : IAsyncLifetime
    {
        /// <summary>
        /// Groups are 1 the row number, 2 the icon word in brackets, 3 the name (lazy, so it ends
        /// at the first " | " before a status), 4 the status in capitals with commas and spaces,
        /// and 5 the rest of the row, if any. For example, "7) [X] | Poster.pdf | FAILED" gives 7,
        /// X, Poster.pdf, FAILED and an empty group 5, and "KEPT, READY" is a single status.
        /// </summary>
        private static readonly Regex Row = new Regex(@"^\s*(\d+)\) \[(\w+)\] \| (.+?) \| ([A-Z, ]+?)( \| .*)?$", RegexOptions.Multiline);
        private readonly PhoneFixture _phone;
        /// <summary>
        /// Number of the tab that was active before the test ran, restored by DisposeAsync.
        /// </summary>
        private string _tab;

        public PendingJobsTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// The active tab is the one whose "number:label" is followed by a star, so only its digits
        /// are kept.
        /// </summary>
        public async Task InitializeAsync() => _tab = Regex.Match(await Screen(), @"(\d+):[^ ]+\*").Groups[1].Value;

        /// <summary>
        /// Back on the tab the test found.
        /// </summary>
        public async Task DisposeAsync() => await _phone.Do("tab " + _tab);

        [Fact]
        public async Task ListsTheUsersJobsInTheActiveTenantUnderTheWaitingLabel()
        {
            await Open();

            // The seed's jobs of Anna in Contoso in the cloud's order, all made within the last
            // quarter hour and kept for a day; the creation date and the minutes left stand as "…".
            var expected = new[]
            {
                "Quarterly report.pdf | READY | [FAPrint] | Follow-Me | [FACalendar] | … | [FAFileO] | 12 | [FAHourglassHalf] | 23h …",
                "Boarding pass.pdf | READY | [FAPrint] | Follow-Me | [FACalendar] | … | [FAFileO] | 1 | [FAHourglassHalf] | 23h …",
                "Budget 2025.pdf | READY | [FAPrint] | Finance secure | [FACalendar] | … | [FAFileO] | 4 | [FAHourglassHalf] | 23h …",
                "Team photo.jpg | PROCESSING | [FAPrint] | Follow-Me | [FACalendar] | … | [FAFileO] | 1 | [FAHourglassHalf] | 23h …",
                "Meeting notes.pdf | NEW | [FAPrint] | Follow-Me | [FACalendar] | … | [FAFileO] | 0 | [FAHourglassHalf] | 23h …",
                "Invoice 1234.pdf | PRINTED | [FAPrint] | Follow-Me | [FACalendar] | … | [FAFileO] | 2 | [FAHourglassHalf] | 23h …",
                "Invoice 1234.pdf | KEPT, READY | [FAPrint] | Follow-Me | [FACalendar] | … | [FAFileO] | 2 | [FAHourglassHalf] | 23h …",
                "Poster.pdf | FAILED",
            };
            // Rows from the name on, with the parts that change over time replaced by "…": a
            // creation stamp of day, month word, four-digit year and time between two pipes, and
            // two-digit minutes at the end of a row, so "23h 59m" becomes "23h …".
            IEnumerable<string> Shown(string s) => Rows(s, 3).Select(row => Regex.Replace(row, @"(?<=\| )\d+ \w+ \d{4}, \d\d:\d\d(?= \|)|\d\dm$", "…"));
            // Until gives back the last screen even when it times out, so the assertion below
            // shows the mismatch.
            var screen = await Until(s => Shown(s).SequenceEqual(expected));

            Assert.Equal(expected, Shown(screen));
            // The test expects three ready jobs, matching the three READY rows and not counting
            // the KEPT, READY copy. The newlines on both sides make it a whole line of the screen.
            Assert.Contains("\n3 jobs ready,  1 job processing\n", screen);
        }

        [Fact]
        public async Task ChoosingAnotherTenantLoadsItsJobsWithItsToken()
        {
            var screen = await Open();
            // Finds the picker row's number, and checks in the same step that Contoso is selected
            // and Fabrikam is choice 1.
            var picker = Regex.Match(screen, @"(\d+)\) picker: Contoso Ltd  choices: 0=Contoso Ltd, 1=Fabrikam Inc").Groups[1].Value;
            Assert.NotEmpty(picker);
            // The finally block puts Contoso back, because later tests in the shared fixture
            // expect it.
            try
            {
                // The cloud answers with the jobs of the tenant whose token comes with the request.
                await _phone.Do($"pick {picker} 1");
                // Waits until the names match, in store order, Anna's non-aborted Fabrikam jobs in
                // the cloud.
                screen = await Until(s => Names(s).SequenceEqual(CloudJobs("t-fabrikam").Select(j => j.JobName)));
                // The literal names make sure the list is not empty, which would make both sides
                // of the wait equal.
                Assert.Equal(new[] { "Fabrikam contract.pdf", "Travel claim.pdf" }, Names(screen));
                Assert.Contains("picker: Fabrikam Inc", screen);
            }
            finally
            {
                await _phone.Do($"pick {picker} 0");
            }

            // Back on Contoso, the list again follows the cloud's Contoso jobs.
            screen = await Until(s => Names(s).SequenceEqual(CloudJobs("t-contoso").Select(j => j.JobName)));
            Assert.Equal(CloudJobs("t-contoso").Select(j => j.JobName), Names(screen));
        }

        [Fact]
        public async Task StatusChangeOfAJobHiddenByTheSearchShowsOnceTheSearchIsCleared()
        {
            await Open();
            // Tapping the search icon adds a search field row. Its number is what "type" needs.
            var search = Regex.Match(await _phone.Tap("[search.png]"), @"(\d+)\) search:").Groups[1].Value;
            try
            {
                // With "Boarding" as the search text, the Budget row is filtered out before its
                // status changes.
                Assert.DoesNotContain("Budget 2025.pdf", await _phone.Do($"type {search} Boarding"));
                // job-c03 is the Budget 2025.pdf job, as the assertion below shows. Its status
                // change arrives while its row is hidden.
                await _phone.SendStatusAsync("job-c03", null, DisplayPrintJobStatus.Printing);
            }
            finally
            {
                // Typing an empty text clears the filter, and the second tap closes the search
                // field.
                await _phone.Do($"type {search} ");
                await _phone.Tap("[search.png]");
            }

            // The row shows the status that arrived while it was hidden.
            Assert.Contains("Budget 2025.pdf | PRINTING |", await _phone.WaitFor("(pull to refresh)"));
            // The cloud never changed it: a reload shows it ready again for the other tests.
            await _phone.Tap("(pull to refresh)");
            await _phone.WaitFor("Budget 2025.pdf | READY |");
        }

        [Fact]
        public async Task SearchFiltersByNameReadyFirstThenByStatusNewestFirst()
        {
            await Open();
            var screen = await _phone.Tap("[search.png]");
            var search = Regex.Match(screen, @"(\d+)\) search:").Groups[1].Value;
            try
            {
                // An upper-case "A" matches "Boarding", "Quarterly" and "Team", so the match
                // ignores case. Boarding pass comes before Quarterly report even though the cloud
                // lists it second.
                screen = await _phone.Do($"type {search} A");
                // Of the seed's jobs with an "a" in their name, the ready ones newest first, then
                // the processing one; the new job is left out.
                Assert.Equal(new[] { "Boarding pass.pdf", "Quarterly report.pdf", "Team photo.jpg" }, Names(screen));
            }
            finally
            {
                await _phone.Do($"type {search} ");
                await _phone.Tap("[search.png]");
            }

            // Once the search is closed, its field row is gone from the screen.
            Assert.DoesNotContain("search:", await _phone.WaitFor("(pull to refresh)"));
        }

        [Fact]
        public async Task OnlyNewAndReadyJobsAreSelectedByATapAndDeselectedByTheNext()
        {
            var screen = await Open();
            var rows = Row.Matches(screen).ToList();
            // Makes sure at least one row is not selectable, so both branches below run.
            Assert.Contains(rows, r => r.Groups[4].Value != "NEW" && r.Groups[4].Value != "READY");
            foreach (var row in rows)
            {
                // The status must be exactly NEW or READY. A "KEPT, READY" row counts as not
                // selectable here.
                var selectable = row.Groups[4].Value == "NEW" || row.Groups[4].Value == "READY";
                var tapped = await _phone.Do(row.Groups[1].Value);
                // A selected row's icon turns to Check, and a row that can't be selected keeps its
                // own icon.
                Assert.Equal(selectable ? "Check" : row.Groups[2].Value, Icon(tapped, row.Groups[1].Value));
                // The Trash action shows only while a row is selected.
                Assert.Equal(selectable, tapped.Contains("[Trash]"));
                // A second tap on the same row number deselects it, bringing back its icon and
                // hiding Trash.
                tapped = await _phone.Do(row.Groups[1].Value);
                Assert.Equal(row.Groups[2].Value, Icon(tapped, row.Groups[1].Value));
                Assert.DoesNotContain("[Trash]", tapped);
            }
        }

        [Fact]
        public async Task DeletedJobsComeBackInPlaceOnUndoElseTheCloudAbortsThem()
        {
            var screen = await Open();
            // Rows are compared from the icon on, leaving out row numbers, which shift when rows
            // are removed.
            var before = Rows(screen, 2);
            var left = before.Where(r => !r.Contains("Boarding pass.pdf") && !r.Contains("Meeting notes.pdf")).ToList();
            // Each of the two names appears in exactly one row.
            Assert.Equal(before.Count - 2, left.Count);

            await SelectAndDelete();
            // The rows disappear at once, before the cloud is called.
            Assert.Equal(left, Rows(await Screen(), 2));
            // The undo comes within the fixture's two-second undo time.
            screen = await _phone.Do("undo");
            // The deleted rows are back in their places, and no selection is left.
            Assert.Equal(before, Rows(screen, 2));
            Assert.DoesNotContain("[Trash]", screen);

            await SelectAndDelete();
            var store = _phone.CloudService<CloudStore>();
            // Waits up to 100 × 100 ms, that is 10 s, until CloudJobs, which leaves out aborted
            // jobs, no longer holds either job.
            for (var i = 0; i < 100 && CloudJobs("t-contoso").Any(j => j.Id == "job-c02" || j.Id == "job-c05"); i++)
            {
                await Task.Delay(100);
            }

            // The store is read under its Gate, which the cloud's own code also uses.
            lock (store.Gate)
            {
                Assert.All(store.Jobs.Where(j => j.Id == "job-c02" || j.Id == "job-c05"), j => Assert.Equal(DisplayPrintJobStatus.Aborted, j.DisplayStatus));
            }

            await _phone.Tap("(pull to refresh)");
            // After the reload the list is the one without the two deleted rows, so they were
            // aborted and not just hidden.
            screen = await Until(s => s.Contains("(pull to refresh)") && Rows(s, 2).SequenceEqual(left));
            Assert.Equal(left, Rows(screen, 2));
        }

        [Theory]
        [InlineData("http://127.0.0.1:1/printing/", "printjob/user/all", "Failed to load jobs. Please check your connection.")]
        [InlineData("graph", "me", "You do not have access. Please sign in again.")]
        [InlineData("printing", "printjob/user/none", "Failed to load jobs (NotFound).")]
        [InlineData("printers", "device/FindByIdOrTemporaryId/dev-contoso-2a", "Failed to load jobs.")]
        public async Task AFailedLoadShowsItsAlert(string service, string path, string alert)
        {
            // Service names map to the app's configured base URIs. Any other value, such as the
            // port 1 address, is used as the base itself.
            var baseUri = service == "graph" ? ClientConfig.GraphResourceUri : service == "printing" ? ClientConfig.PrintingService
                : service == "printers" ? ClientConfig.PrintersService : service;
            // The view model gets the app's own token and tenant accessors, but a handler factory
            // for the case's base, so the load uses that base with the case's path.
            var viewModel = new JobsViewModel(App.Container.GetInstance<ITokenAccessor<UserTokenAccessor>>(),
                new MessageHandlerFactory<UniqueJob>(baseUri), App.Container.GetInstance<IActiveTenantAccessor>());
            // Remembers how much output there is, so only toasts written by this load are checked.
            var written = Output().Length;

            await viewModel.ReLoadItemsAsync(path);

            Assert.Contains($"[toast] {alert}\n", Output().Substring(written));
        }

        private async Task SelectAndDelete()
        {
            await _phone.Tap("Boarding pass.pdf");
            Assert.Equal("Check", Icon(await _phone.Tap("Meeting notes.pdf"), "Meeting notes.pdf"));
            // Output offset before the delete, so only this snackbar counts.
            var written = Output().Length;
            Assert.DoesNotContain("[Trash]", await _phone.Tap("[Trash]"));
            Assert.Contains("[snackbar] 2 job(s) deleted", Output().Substring(written));
        }

        /// <summary>
        /// Opens the tab on a fresh load of the list, with the cloud's jobs as the seed has them
        /// whatever other tests did with them.
        /// </summary>
        private async Task<string> Open()
        {
            // Puts the shared store back to its seed jobs, undoing deletions and kept copies made
            // by other tests.
            var store = _phone.CloudService<CloudStore>();
            // A new CloudStore built from the cloud's configuration and environment provides a
            // fresh set of seed jobs.
            var seed = new CloudStore(_phone.CloudService<IConfiguration>(), _phone.CloudService<IHostEnvironment>()).Jobs;
            lock (store.Gate)
            {
                store.Jobs.Clear();
                store.Jobs.AddRange(seed);
            }

            // Opens tab 0 and reloads, then waits for the Contoso list with at least one job row.
            await _phone.Do("tab 0");
            await _phone.Tap("(pull to refresh)");
            return await Until(s => s.Contains("(pull to refresh)") && s.Contains("picker: Contoso Ltd") && Row.IsMatch(s));
        }

        private Task<string> Screen() => _phone.Screen();

        /// <summary>
        /// Reads the screen every 100 ms until the condition holds or 15 seconds pass, and returns
        /// the last screen either way.
        /// </summary>
        private async Task<string> Until(Func<string, bool> shows)
        {
            var screen = await Screen();
            for (var end = DateTime.UtcNow.AddSeconds(15); !shows(screen) && DateTime.UtcNow < end; screen = await Screen())
            {
                await Task.Delay(100);
            }

            return screen;
        }

        private string Output()
        {
            // The output writer is locked while it is read, as the other phone tests lock it too.
            lock (_phone.Output) return _phone.Output.ToString();
        }

        /// <summary>
        /// The rows of the list from the icon (group 2) on, or from the name (group 3) on.
        /// </summary>
        private static List<string> Rows(string screen, int from) =>
            Row.Matches(screen).Select(m => m.Value.Substring(m.Groups[from].Index - m.Index).TrimEnd()).ToList();

        /// <summary>
        /// Job names in screen order, taken from group 3.
        /// </summary>
        private static List<string> Names(string screen) => Row.Matches(screen).Select(m => m.Groups[3].Value).ToList();

        /// <summary>
        /// Icon word of the first row whose number or name equals the given text. First throws if
        /// no row matches.
        /// </summary>
        private static string Icon(string screen, string row) =>
            Row.Matches(screen).First(m => m.Groups[1].Value == row || m.Groups[3].Value == row).Groups[2].Value;

        /// <summary>
        /// Anna's jobs in the given tenant, leaving out aborted ones, each passed through
        /// CloudStore.Snapshot while the Gate is held, so the list can be used after the lock is
        /// released.
        /// </summary>
        private List<PrintJobData> CloudJobs(string tenantId)
        {
            var store = _phone.CloudService<CloudStore>();
            lock (store.Gate)
            {
                return store.Jobs.Where(j => j.UserEmail == "anna@contoso.test" && j.TenantId == tenantId && j.DisplayStatus != DisplayPrintJobStatus.Aborted)
                    .Select(CloudStore.Snapshot).ToList();
            }
        }
    }
}
