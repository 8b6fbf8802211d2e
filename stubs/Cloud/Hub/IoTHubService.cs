// Stand-in for the print service's cloud: its IoT hub, kept in memory (devices and their keys,
// cloud-to-device queues, direct method calls and who is connected).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Cloud.Hub
{
    /// <summary>
    /// The hub's state and answers. Requests are signed with the HMAC-SHA256 of the resource (the
    /// service's key name or the device id) under its base64 key. Devices long-poll for messages and
    /// method calls; a device is connected from connect to close while it keeps polling.
    /// </summary>
    public sealed class IoTHubService
    {
        private static readonly TimeSpan PollTime = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan LockTime = TimeSpan.FromSeconds(30);
        private const int PageSize = 100;

        private readonly ConcurrentDictionary<string, HubDevice> _devices = new ConcurrentDictionary<string, HubDevice>();
        private readonly CancellationToken _stopping;

        /// <summary>
        /// The service's key name and key come from the IoTHub:ConnectionString setting.
        /// </summary>
        public IoTHubService(IConfiguration configuration, IHostApplicationLifetime lifetime)
        {
            var parts = configuration["IoTHub:ConnectionString"].Split(';')
                .Select(part => part.Split('=', 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);
            KeyName = parts["SharedAccessKeyName"];
            Key = parts["SharedAccessKey"];
            _stopping = lifetime.ApplicationStopping;
        }

        public string KeyName { get; }

        public string Key { get; }

        public bool IsService(HttpRequest request) => IsSigned(request, KeyName, Key);

        /// <summary>
        /// Null when the request is signed with the device's key: 404 for an unknown device, 401 for a
        /// wrong key.
        /// </summary>
        public IResult CheckDevice(string id, HttpRequest request)
        {
            if (!_devices.TryGetValue(id, out var device)) return NotFound(id);
            if (!IsSigned(request, id, device.PrimaryKey)) return Results.Text($"Wrong key for device '{id}'", statusCode: 401);
            device.LastSeen = DateTime.UtcNow;
            return null;
        }

        public IResult AddDevice(string id)
        {
            var device = new HubDevice(id, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
            return _devices.TryAdd(id, device) ? DeviceJson(device) : Results.Text($"Device '{id}' already exists", statusCode: 409);
        }

        public IResult GetDevice(string id) => _devices.TryGetValue(id, out var device) ? DeviceJson(device) : NotFound(id);

        /// <summary>
        /// Reads the ids of a "deviceId in ['a', 'b']" clause (all devices without one) and pages the
        /// registered ones in that order; the continuation token is the next index.
        /// </summary>
        public IResult Query(QueryRequest request)
        {
            var clause = Regex.Match(request.Query ?? "", @"\bin\s*\[(.*)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var devices = clause.Success
                ? Regex.Matches(clause.Groups[1].Value, "'([^']*)'").Select(match => match.Groups[1].Value).Distinct()
                    .Select(id => _devices.GetValueOrDefault(id)).Where(device => device != null).ToList()
                : _devices.Values.OrderBy(device => device.Id, StringComparer.Ordinal).ToList();
            var start = int.TryParse(request.ContinuationToken, out var index) ? index : 0;
            var now = DateTime.UtcNow;
            var items = devices.Skip(start).Take(PageSize)
                .Select(device => new { deviceId = device.Id, connectionState = device.IsConnected(now) ? "Connected" : "Disconnected" });
            var next = start + PageSize < devices.Count ? (start + PageSize).ToString() : null;
            return Results.Json(new { items, continuationToken = next });
        }

        /// <summary>
        /// Queues a message for the device; one already expired is dropped.
        /// </summary>
        public IResult Send(string id, SendRequest request)
        {
            if (!_devices.TryGetValue(id, out var device)) return NotFound(id);
            if (request.ExpiryTimeUtc == null || request.ExpiryTimeUtc > DateTimeOffset.UtcNow)
            {
                lock (device) device.Messages.Add(new HubMessage { Body = request.Body, ExpiryTimeUtc = request.ExpiryTimeUtc });
                device.Notify();
            }

            return Results.NoContent();
        }

        /// <summary>
        /// Waits ConnectTimeout for the device to be connected (404 if not), then ResponseTimeout for
        /// its handler's answer (504 if none).
        /// </summary>
        public async Task<IResult> InvokeAsync(string id, InvokeRequest request, CancellationToken aborted)
        {
            if (!_devices.TryGetValue(id, out var device)) return NotFound(id);
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(aborted, _stopping);
            try
            {
                var online = await WaitForAsync(device, () => device.IsConnected(DateTime.UtcNow) ? device : null,
                    TimeSpan.FromSeconds(request.ConnectTimeoutInSeconds), cancellation.Token);
                if (online == null) return Results.Text($"Device '{id}' is not online", statusCode: 404);

                var call = new HubMethodCall { RequestId = Guid.NewGuid().ToString("N"), Payload = request.Payload };
                lock (device) device.Calls.Add(call);
                device.Notify();
                try
                {
                    var answer = await call.Answer.Task.WaitAsync(TimeSpan.FromSeconds(request.ResponseTimeoutInSeconds), cancellation.Token);
                    return Results.Json(new { status = answer.Status, payload = answer.Payload });
                }
                catch (TimeoutException)
                {
                    return Results.Text($"Device '{id}' did not answer '{request.MethodName}' in time", statusCode: 504);
                }
                finally
                {
                    lock (device) device.Calls.Remove(call);
                }
            }
            catch (OperationCanceledException)
            {
                return Results.StatusCode(503);
            }
        }

        public IResult Connect(string id)
        {
            var device = _devices[id];
            device.Open = true;
            device.Notify();
            return Results.NoContent();
        }

        /// <summary>
        /// Messages received but not completed are given again on the next connect.
        /// </summary>
        public IResult Close(string id)
        {
            var device = _devices[id];
            device.Open = false;
            lock (device) device.Messages.ForEach(message => message.LockedUntil = DateTime.MinValue);
            return Results.NoContent();
        }

        /// <summary>
        /// The oldest unexpired message not locked by an earlier receive, locked for a while under a
        /// new token; no content after a while without one.
        /// </summary>
        public Task<IResult> ReceiveAsync(string id, CancellationToken aborted) => PollAsync(id, device =>
        {
            var now = DateTime.UtcNow;
            device.Messages.RemoveAll(message => message.ExpiryTimeUtc <= now);
            var next = device.Messages.FirstOrDefault(message => message.LockedUntil <= now);
            if (next == null) return null;
            next.LockToken = Guid.NewGuid().ToString("N");
            next.LockedUntil = now + LockTime;
            return new { lockToken = next.LockToken, body = next.Body };
        }, aborted);

        public IResult Complete(string id, string lockToken)
        {
            var device = _devices[id];
            int removed;
            lock (device) removed = device.Messages.RemoveAll(message => message.LockToken == lockToken);
            return removed > 0 ? Results.NoContent() : Results.Text($"Lock '{lockToken}' is not held", statusCode: 412);
        }

        public Task<IResult> TakeMethodAsync(string id, CancellationToken aborted) => PollAsync(id, device =>
        {
            var next = device.Calls.FirstOrDefault(call => !call.Taken);
            if (next == null) return null;
            next.Taken = true;
            return new { requestId = next.RequestId, payload = next.Payload };
        }, aborted);

        /// <summary>
        /// An answer to a call that has already timed out is dropped.
        /// </summary>
        public IResult Answer(string id, string requestId, MethodAnswer answer)
        {
            var device = _devices[id];
            lock (device) device.Calls.FirstOrDefault(call => call.RequestId == requestId)?.Answer.TrySetResult(answer);
            return Results.NoContent();
        }

        private async Task<IResult> PollAsync(string id, Func<HubDevice, object> take, CancellationToken aborted)
        {
            var device = _devices[id];
            Interlocked.Increment(ref device.ActivePolls);
            try
            {
                using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(aborted, _stopping);
                var item = await WaitForAsync(device, () => take(device), PollTime, cancellation.Token);
                return item == null ? Results.NoContent() : Results.Json(item);
            }
            catch (OperationCanceledException)
            {
                return Results.StatusCode(503);
            }
            finally
            {
                Interlocked.Decrement(ref device.ActivePolls);
                device.LastSeen = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Tries take under the device's lock, again after each change, until it gives something or
        /// the time is up (then null).
        /// </summary>
        private static async Task<T> WaitForAsync<T>(HubDevice device, Func<T> take, TimeSpan time, CancellationToken cancellationToken) where T : class
        {
            var until = DateTime.UtcNow + time;
            while (true)
            {
                Task changed;
                lock (device)
                {
                    var item = take();
                    if (item != null) return item;
                    changed = device.Changed.Task;
                }

                var left = until - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return null;
                try
                {
                    await changed.WaitAsync(left, cancellationToken);
                }
                catch (TimeoutException)
                {
                    return null;
                }
            }
        }

        private static bool IsSigned(HttpRequest request, string resource, string key)
        {
            var signature = Convert.ToBase64String(HMACSHA256.HashData(Convert.FromBase64String(key), Encoding.UTF8.GetBytes(resource)));
            var expected = $"SharedAccessSignature sr={Uri.EscapeDataString(resource)}&sig={Uri.EscapeDataString(signature)}";
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(request.Headers.Authorization.ToString()));
        }

        private static IResult NotFound(string id) => Results.Text($"Device '{id}' not found", statusCode: 404);

        private static IResult DeviceJson(HubDevice device)
            => Results.Json(new { id = device.Id, authentication = new { symmetricKey = new { primaryKey = device.PrimaryKey } } });
    }

    public sealed record QueryRequest(string Query, string ContinuationToken);

    public sealed record SendRequest(byte[] Body, DateTimeOffset? ExpiryTimeUtc);

    public sealed record InvokeRequest(string MethodName, string Payload, double ConnectTimeoutInSeconds, double ResponseTimeoutInSeconds);

    public sealed record MethodAnswer(int Status, string Payload);

    /// <summary>
    /// A registered device: its key, whether it is connected, and what waits for it. Lists are
    /// changed under a lock on the device.
    /// </summary>
    internal sealed class HubDevice
    {
        private static readonly TimeSpan IdleTime = TimeSpan.FromSeconds(10);

        public int ActivePolls;

        public HubDevice(string id, string primaryKey)
        {
            Id = id;
            PrimaryKey = primaryKey;
        }

        public string Id { get; }

        public string PrimaryKey { get; }

        public bool Open { get; set; }

        public DateTime LastSeen { get; set; }

        public List<HubMessage> Messages { get; } = new List<HubMessage>();

        public List<HubMethodCall> Calls { get; } = new List<HubMethodCall>();

        public TaskCompletionSource Changed { get; private set; } = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Opened and not closed, and polling now or lately: a client that stopped without closing
        /// times out.
        /// </summary>
        public bool IsConnected(DateTime now) => Open && (ActivePolls > 0 || now - LastSeen < IdleTime);

        /// <summary>
        /// Wakes everyone waiting on this device.
        /// </summary>
        public void Notify()
        {
            TaskCompletionSource changed;
            lock (this)
            {
                changed = Changed;
                Changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            changed.SetResult();
        }
    }

    internal sealed class HubMessage
    {
        public byte[] Body { get; init; }

        public DateTimeOffset? ExpiryTimeUtc { get; init; }

        public string LockToken { get; set; }

        public DateTime LockedUntil { get; set; }
    }

    internal sealed class HubMethodCall
    {
        public string RequestId { get; init; }

        public string Payload { get; init; }

        public bool Taken { get; set; }

        public TaskCompletionSource<MethodAnswer> Answer { get; } = new TaskCompletionSource<MethodAnswer>(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
