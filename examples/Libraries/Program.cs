/*
 * Runs the libraries from outside, against a running cloud. It prints the subnet range's first and
 * last address and count, then the file's PDF and JPEG checks and its MIME type by extension. It
 * then registers a new client with the cloud's IoT hub and starts an IoTHubClientSubscriber for
 * it. It sends that client a PrintJobStatusChangedAction payload through IoTHubPublisher.
 * StatusPrinter's Executed task ends the wait, and then the listening loop is stopped and awaited
 * before the subscriber is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LightInject;
using Microsoft.Extensions.Logging.Abstractions;
using Talmevio.Abstractions;
using Talmevio.Contracts;
using Talmevio.Documents;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.IoTHub;
using Talmevio.Network.Messaging.Messages;

namespace Talmevio.Examples.Libraries
{
    /// <summary>
    /// Calls the libraries as a program outside this project would: a subnet range, a document's
    /// type, and a job status sent through the cloud stand-in's IoT hub to a subscriber.
    /// Usage: FILE IP-ADDRESS SUBNET-MASK, with the cloud running (bash stubs/Cloud/start.sh).
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Any argument count other than three exits with 2 before anything is read.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: FILE IP-ADDRESS SUBNET-MASK");
                return 2;
            }

            var range = IPAddress.Parse(args[1]).CreateSubnetRange(IPAddress.Parse(args[2])).ToList();
            Console.WriteLine($"Subnet: {range.First()} - {range.Last()} ({range.Count} addresses)");

            var file = args[0];
            var bytes = File.ReadAllBytes(file);
            var (isPdf, isJpeg) = (bytes.IsPdf(), bytes.IsJfif());
            Console.WriteLine($"{Path.GetFileName(file)}: PDF {isPdf}, JPEG {isJpeg}, MIME type {MimeTypeMap.GetMimeType(Path.GetExtension(file))}");

            // The hub of the cloud stand-in, as its own settings name it.
            var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cloudsettings.json")));
            var config = new AzureIoTHubConfig { NotificationConnectionString = settings.RootElement.GetProperty("IoTHub").GetProperty("ConnectionString").GetString() };
            var hostName = config.NotificationConnectionString.Split(';').Single(part => part.StartsWith("HostName=")).Substring("HostName=".Length);

            var registry = new IoTHubRegistry(config);
            // Pairs the client id with the key the registry returns for it and with the hub's host
            // name. The subscriber gets this function as well as a first registration.
            async Task<IoTHubRegistration> RegisterAsync(string clientId, CancellationToken cancellationToken)
                => new IoTHubRegistration { ClientId = clientId, ClientKey = await registry.AddOrGetClientRegistration(clientId), NotificationHostname = hostName };

            var printer = new StatusPrinter();
            var container = new ServiceContainer();
            // The subscriber is given this container, which holds the action types and holds
            // StatusPrinter as the execution for PrintJobStatusChangedAction.
            container.Register<NoOpAction>();
            container.Register<PrintJobStatusChangedAction>();
            container.RegisterInstance<INotificationExecution<PrintJobStatusChangedAction>>(printer);

            // "N" formats the Guid as 32 hex digits without hyphens, so each run uses a new client
            // id.
            var clientId = "example-" + Guid.NewGuid().ToString("N");
            using (var subscriber = new IoTHubClientSubscriber(await RegisterAsync(clientId, CancellationToken.None), RegisterAsync, container, NullLoggerFactory.Instance))
            {
                // The callback completes this once listening has started, so the notification is
                // sent only after that. Asynchronous continuations keep the rest of Main from
                // running inside the callback.
                var listening = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var loop = subscriber.StartListeningAsync(() => listening.TrySetResult(true), CancellationToken.None);
                await listening.Task;

                // A document of a known type is ready to print; anything else failed.
                var status = isPdf || isJpeg ? DisplayPrintJobStatus.Ready : DisplayPrintJobStatus.Failed;
                // The status is cast to int for the payload; StatusPrinter casts NewStatus back to
                // print its name.
                var payload = PrintJobStatusChangedAction.CreatePayload(Path.GetFileName(file), "t-example", (int)status);
                await new IoTHubPublisher(config).SendNotificationAsync(clientId, payload, CancellationToken.None);

                // Throws TimeoutException if no status arrives within 30 seconds.
                await printer.Executed.Task.WaitAsync(TimeSpan.FromSeconds(30));
                // Stop comes first so that awaiting the loop can finish before the subscriber is
                // disposed.
                subscriber.StopListening();
                await loop;
            }

            return 0;
        }

        /// <summary>
        /// Executes a received status change by printing the job and its status.
        /// </summary>
        private sealed class StatusPrinter : INotificationExecution<PrintJobStatusChangedAction>
        {
            public TaskCompletionSource<bool> Executed { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task NotificationExecuteAsync(PrintJobStatusChangedAction action, CancellationToken cancellationToken)
            {
                Console.WriteLine($"Job {action.PrintJobId} (tenant {action.TenantId}) received by {action.Topic}: {(DisplayPrintJobStatus)action.NewStatus}");
                // TrySetResult, so a second delivery does not throw.
                Executed.TrySetResult(true);
                return Task.CompletedTask;
            }
        }
    }
}
