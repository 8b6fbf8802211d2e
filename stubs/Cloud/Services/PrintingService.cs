// Stand-in for the print service's cloud: its printing service (a user's print jobs, made,
// processed, released, kept and aborted), working on the cloud's data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Cloud.Auth;
using Cloud.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Talmevio.Contracts;
using Talmevio.Documents;

namespace Cloud.Services
{
    /// <summary>
    /// Every status change is pushed to the phones of the job's user. Statuses only move up: a
    /// step in the background is dropped once the job has got as far meanwhile (e.g. aborted).
    /// </summary>
    public sealed class PrintingService
    {
        private static readonly TimeSpan StepTime = TimeSpan.FromSeconds(1);

        private readonly CloudStore _store;
        private readonly PhoneNotifier _notifier;
        private readonly JobBlobs _blobs;
        private readonly ILogger<PrintingService> _logger;
        private readonly CancellationToken _stopping;

        public PrintingService(CloudStore store, PhoneNotifier notifier, JobBlobs blobs, ILogger<PrintingService> logger, IHostApplicationLifetime lifetime)
        {
            _store = store;
            _notifier = notifier;
            _blobs = blobs;
            _logger = logger;
            _stopping = lifetime.ApplicationStopping;
        }

        /// <summary>
        /// The caller's jobs in the tenant, but the aborted ones.
        /// </summary>
        public IResult UserJobs(Caller caller)
        {
            lock (_store.Gate)
                return Results.Json(Mine(caller).Where(job => job.DisplayStatus != DisplayPrintJobStatus.Aborted).Select(CloudStore.Snapshot).ToList());
        }

        /// <summary>
        /// The caller's jobs that can be released at the device: a ready job shows as PrintReady,
        /// a kept copy as KeptReady.
        /// </summary>
        public IResult DeviceJobs(Caller caller, string deviceId)
        {
            var refused = CheckDevice(caller, deviceId);
            if (refused != null) return refused;
            lock (_store.Gate)
            {
                var jobs = ReleasableAt(caller, deviceId).Select(CloudStore.Snapshot).ToList();
                jobs.ForEach(job => job.DisplayStatus = job.DisplayStatus == DisplayPrintJobStatus.Ready ? DisplayPrintJobStatus.PrintReady : job.DisplayStatus);
                return Results.Json(jobs);
            }
        }

        /// <summary>
        /// A new job (New) for a printer the caller may use, and where to upload its file.
        /// </summary>
        public async Task<IResult> CreateAsync(Caller caller, CreateJobRequest request)
        {
            var now = DateTime.UtcNow;
            var job = new PrintJobData
            {
                Id = Guid.NewGuid().ToString(),
                TenantId = caller.TenantId,
                JobName = request.JobName,
                CreationTime = now,
                ExpirationTime = now + CloudStore.JobLifetime,
                FileStoredInCloud = true,
                UserEmail = caller.User.Mail,
                UserDisplayName = caller.User.DisplayName,
                DisplayStatus = DisplayPrintJobStatus.New
            };
            lock (_store.Gate)
            {
                job.Printer = _store.Printers.FirstOrDefault(printer => printer.Id == request.PrinterId && printer.TenantId == caller.TenantId);
                if (job.Printer == null) return Results.Text($"Printer '{request.PrinterId}' not found", statusCode: 404);
                if (!CloudStore.MayUse(caller.User, caller.TenantId, job.Printer.AccessGroups))
                    return Results.Text($"You may not print to '{job.Printer.Name}'", statusCode: 403);
                _store.Jobs.Add(job);
            }

            var uploadUri = await _blobs.CreateUploadUriAsync(job.Id);
            return Results.Json(new { printJobId = job.Id, blobSasUri = uploadUri.ToString() });
        }

        /// <summary>
        /// Reads the uploaded file of a New job: a PDF or JPEG gets its size and pages recorded and
        /// goes Processing, then in the background a pull job Ready, a direct one Printing and
        /// Printed. A missing or unreadable file fails the job (400).
        /// </summary>
        public async Task<IResult> ProcessAsync(Caller caller, string jobId)
        {
            PrintJobData job;
            lock (_store.Gate) job = Mine(caller).FirstOrDefault(mine => mine.Id == jobId);
            if (job == null) return Results.Text($"Print job '{jobId}' not found", statusCode: 404);
            if (job.DisplayStatus != DisplayPrintJobStatus.New) return Results.Text($"Print job '{job.JobName}' is already processed", statusCode: 409);

            var file = await _blobs.ReadAsync(jobId);
            var failure = file == null ? "No file was uploaded for the print job"
                : !file.IsPdf() && !file.IsJfif() ? "The file is not a document that can be printed (PDF or JPEG)"
                : null;
            lock (_store.Gate)
            {
                if (failure != null)
                {
                    job.FailedState = file == null ? CloudPrintJobStatus.Created : CloudPrintJobStatus.Uploaded;
                    job.FailedStateInfo = failure;
                    job.DisplayStatus = DisplayPrintJobStatus.Failed;
                }
                else
                {
                    // A picture is one colour page; the pages of a PDF are counted as monochrome.
                    job.Document.Size = file.Length;
                    job.Document.PagesColor = file.IsPdf() ? 0 : 1;
                    job.Document.PagesMonochrome = file.IsPdf() ? CountPdfPages(file) : 0;
                    job.ProcessedTime = DateTime.UtcNow;
                    job.DisplayStatus = DisplayPrintJobStatus.Processing;
                }
            }

            await _notifier.PushStatusAsync(caller.User, job, job.DisplayStatus);
            if (failure != null) return Results.Text(failure, statusCode: 400);

            InBackground(() => job.Printer.Type == PrinterType.Direct
                ? StepAsync(caller.User, job, DisplayPrintJobStatus.Printing, DisplayPrintJobStatus.Printed)
                : StepAsync(caller.User, job, DisplayPrintJobStatus.Ready));
            return Results.Ok();
        }

        /// <summary>
        /// Prints the chosen jobs that are ready at the device (Printing now, Printed a moment
        /// later); with keep, each printed job leaves a kept copy (KeptReady) to print again.
        /// </summary>
        public IResult Release(Caller caller, ReleaseRequest request)
        {
            var refused = CheckDevice(caller, request.DeviceId);
            if (refused != null) return refused;
            List<PrintJobData> jobs;
            lock (_store.Gate)
            {
                jobs = ReleasableAt(caller, request.DeviceId).Where(job => request.PrintJobIds?.Contains(job.Id) == true).ToList();
                jobs.ForEach(job => job.DisplayStatus = DisplayPrintJobStatus.Printing);
            }

            foreach (var job in jobs)
            {
                InBackground(async () =>
                {
                    await _notifier.PushStatusAsync(caller.User, job, DisplayPrintJobStatus.Printing);
                    await StepAsync(caller.User, job, DisplayPrintJobStatus.Printed);
                    if (request.Keep && job.DisplayStatus == DisplayPrintJobStatus.Printed) await KeepCopyAsync(caller.User, job);
                });
            }

            return Results.Ok();
        }

        /// <summary>
        /// Aborts the caller's chosen jobs that have not finished yet.
        /// </summary>
        public async Task<IResult> AbortAsync(Caller caller, string[] jobIds)
        {
            List<PrintJobData> jobs;
            lock (_store.Gate)
            {
                jobs = Mine(caller).Where(job => jobIds?.Contains(job.Id) == true && job.DisplayStatus < DisplayPrintJobStatus.Printed).ToList();
                jobs.ForEach(job => job.DisplayStatus = DisplayPrintJobStatus.Aborted);
            }

            foreach (var job in jobs) await _notifier.PushStatusAsync(caller.User, job, DisplayPrintJobStatus.Aborted);
            return Results.Ok();
        }

        /// <summary>
        /// Counts "/Type /Page" objects (not "/Pages"); at least one.
        /// </summary>
        public static int CountPdfPages(byte[] pdf)
            => Math.Max(1, Regex.Matches(Encoding.Latin1.GetString(pdf), @"/Type\s*/Page(?!s)").Count);

        private IEnumerable<PrintJobData> Mine(Caller caller)
            => _store.Jobs.Where(job => job.TenantId == caller.TenantId && job.UserEmail == caller.User.Mail);

        /// <summary>
        /// Pull jobs of printers that print at the device, ready or kept, not expired.
        /// </summary>
        private IEnumerable<PrintJobData> ReleasableAt(Caller caller, string deviceId)
        {
            var now = DateTime.UtcNow;
            return Mine(caller).Where(job => job.Printer.Type == PrinterType.Pull && job.Printer.Devices.Contains(deviceId) && job.ExpirationTime > now
                && (job.DisplayStatus == DisplayPrintJobStatus.Ready || job.OriginalId != null && job.DisplayStatus == DisplayPrintJobStatus.KeptReady));
        }

        private IResult CheckDevice(Caller caller, string deviceId)
        {
            lock (_store.Gate)
            {
                var device = _store.Devices.FirstOrDefault(device => device.Id == deviceId && device.TenantId == caller.TenantId);
                if (device == null) return Results.Text($"Device '{deviceId}' not found", statusCode: 404);
                return CloudStore.MayUse(caller.User, caller.TenantId, device.AccessGroups) ? null : Results.Text($"You may not use '{device.Name}'", statusCode: 403);
            }
        }

        /// <summary>
        /// Moves the job through the steps a StepTime apart, unless it has got that far meanwhile.
        /// </summary>
        private async Task StepAsync(CloudUser user, PrintJobData job, params DisplayPrintJobStatus[] steps)
        {
            foreach (var step in steps)
            {
                await Task.Delay(StepTime, _stopping);
                lock (_store.Gate)
                {
                    if (job.DisplayStatus >= step) return;
                    job.DisplayStatus = step;
                    if (step == DisplayPrintJobStatus.Printed) job.CompletionTime = DateTime.UtcNow;
                }

                await _notifier.PushStatusAsync(user, job, step);
            }
        }

        /// <summary>
        /// A copy of a printed job to print again, tied to the job it was first made from.
        /// </summary>
        private async Task KeepCopyAsync(CloudUser user, PrintJobData job)
        {
            var now = DateTime.UtcNow;
            PrintJobData copy;
            lock (_store.Gate)
            {
                copy = CloudStore.Snapshot(job);
                copy.Id = Guid.NewGuid().ToString();
                copy.OriginalId = job.OriginalId ?? job.Id;
                copy.Printer = job.Printer;
                copy.CreationTime = now;
                copy.ExpirationTime = now + CloudStore.JobLifetime;
                copy.CompletionTime = null;
                copy.DisplayStatus = DisplayPrintJobStatus.KeptReady;
                _store.Jobs.Add(copy);
            }

            await _notifier.PushStatusAsync(user, copy, DisplayPrintJobStatus.KeptReady);
        }

        private void InBackground(Func<Task> work) => Task.Run(async () =>
        {
            try
            {
                await work();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "A print job step failed");
            }
        });
    }

    public sealed record CreateJobRequest(string PrinterId, string JobName, string MimeType);

    public sealed record ReleaseRequest(string DeviceId, string[] PrintJobIds, bool Keep);
}
