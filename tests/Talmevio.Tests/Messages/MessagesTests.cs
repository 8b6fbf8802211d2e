/*
 * Round-trip tests for message actions. Each payload from an action's CreatePayload is serialized
 * to JSON with Newtonsoft and read back, its type name is resolved to the action's type, its
 * properties are copied onto a fresh action, and the action is executed. The stub execution must
 * receive that same instance. Notify covers notification actions and Call covers method actions.
 * Screen stands in for the translator and presenter that PrintingServiceStartedAction also takes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Talmevio.Abstractions;
using Talmevio.Network.Messaging;
using Talmevio.Network.Messaging.Messages;
using Xunit;

namespace Talmevio.Tests.Messages;

public class MessagesTests
{
    class Execution<T> : INotificationExecution<T> where T : INotificationAction
    {
        /// <summary>
        /// Holds the last action passed in, so the helpers can check that it is the same instance.
        /// </summary>
        public object Got;
        /// <summary>
        /// The action is recorded before the check, so it is kept even when the "fail" message code
        /// makes this throw.
        /// </summary>
        public Task NotificationExecuteAsync(T action, CancellationToken ct) =>
            (Got = action) is NotificationMessageAction { MessageCode: "fail" } ? throw new InvalidOperationException() : Task.CompletedTask;
    }

    class Method<T> : IMethodExecution<T> where T : IMethodAction
    {
        public object Got;
        /// <summary>
        /// Always answers 200 and records the action as the result value.
        /// </summary>
        public Task<MethodActionResult> MethodExecuteAsync(T action, CancellationToken ct) => Task.FromResult(new MethodActionResult(200, Got = action));
    }

    class Screen : IMessageTranslator, IMessagePresenter
    {
        public List<string> Shown = new();
        /// <summary>
        /// Joins the code and arguments, e.g. "up" with ["a","b"] gives "up:a,b", and "none" with
        /// no arguments gives "none:".
        /// </summary>
        public string Translate(string code, string[] args) => code + ":" + string.Join(",", args);
        public Task PresentAsync(string message, CancellationToken ct) { Shown.Add(message); return Task.CompletedTask; }
    }

    // Through JSON and back into the action, as the receiver rebuilds it.
    static P Wire<P>(MessagePayload payload, IMessageActionBase action) where P : MessagePayload
    {
        // Serializing the payload and deserializing it as P drops anything the wire type cannot
        // carry.
        var wire = JsonConvert.DeserializeObject<P>(JsonConvert.SerializeObject(payload));
        // TypeName on the wire must resolve to the exact action class before any properties are
        // copied.
        Assert.Equal(action.GetType(), SystemTypes.InferType(wire.TypeName));
        action.SetProperties(wire);
        return wire;
    }

    static async Task<T> Notify<T>(MessagePayload payload, Func<INotificationExecution<T>, T> create) where T : class, INotificationAction
    {
        var execution = new Execution<T>();
        var action = create(execution);
        Wire<MessagePayload>(payload, action);
        await action.ExecuteAsync(CancellationToken.None);
        Assert.Same(action, execution.Got);
        return action;
    }

    static async Task<T> Call<T>(MethodPayload payload, Func<IMethodExecution<T>, T> create) where T : class, IMethodAction
    {
        var execution = new Method<T>();
        var action = create(execution);
        // For method payloads the wire method name equals the action's class name.
        Assert.Equal(typeof(T).Name, Wire<MethodPayload>(payload, action).MethodName);
        // Code 200 comes from the Method stub, so the action passed the stub's result through
        // unchanged.
        Assert.Equal(200, (await action.ExecuteAsync(CancellationToken.None)).Code);
        Assert.Same(action, execution.Got);
        return action;
    }

    [Fact]
    public async Task Notifications()
    {
        var abort = await Notify<AbortPrintJobAction>(AbortPrintJobAction.CreatePayload("j", "t"), e => new(e));
        Assert.Equal(("j", "t"), (abort.PrintJobId, abort.TenantId));
        Assert.Equal("Qa", (await Notify<RequestApplicationExitAction>(RequestApplicationExitAction.CreatePayload("Qa"), e => new(e))).Environment);
        Assert.Equal("t", (await Notify<RequestDriverUploadAction>(RequestDriverUploadAction.CreatePayload("t"), e => new(e))).TenantId);
    }

    [Fact]
    public async Task PrintJobStatusChanged()
    {
        var payload = PrintJobStatusChangedAction.CreatePayload("j", "t", 210);
        // The payload carries a default lifetime of one minute.
        Assert.Equal(TimeSpan.FromMinutes(1), payload.TimeToLive);
        var a = await Notify<PrintJobStatusChangedAction>(payload, e => new(e));
        // The three-argument overload leaves OriginalJobId null.
        Assert.Equal(("j", null, "t", 210), (a.PrintJobId, a.OriginalJobId, a.TenantId, a.NewStatus));
        a = await Notify<PrintJobStatusChangedAction>(PrintJobStatusChangedAction.CreatePayload("j", "o", "t", 230), e => new(e));
        Assert.Equal(("j", "o", "t", 230), (a.PrintJobId, a.OriginalJobId, a.TenantId, a.NewStatus));
    }

    [Fact]
    public async Task RequestOapsConfiguration()
    {
        var a = await Notify<RequestOapsConfigurationAction>(RequestOapsConfigurationAction.CreatePayload("o", "p", "t", true, false, true), e => new(e));
        Assert.Equal(("o", "p", "t", true, false, true), (a.OapsId, a.PrinterName, a.TenantId, a.Color, a.Duplex, a.Collate));
    }

    [Fact]
    public async Task PrintingServiceStarted()
    {
        var s = new Screen();
        Assert.Equal(new[] { "a", "b" }, (await Notify<PrintingServiceStartedAction>(PrintingServiceStartedAction.CreatePayload("up", "a", "b"), e => new(e, s, s))).MessageArguments);
        // With no arguments MessageArguments is empty, not null, and the message is still shown.
        Assert.Empty((await Notify<PrintingServiceStartedAction>(PrintingServiceStartedAction.CreatePayload("none"), e => new(e, s, s))).MessageArguments);
        // The "fail" code makes the execution throw, and the exception reaches the caller of
        // ExecuteAsync.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Notify<PrintingServiceStartedAction>(PrintingServiceStartedAction.CreatePayload("fail"), e => new(e, s, s)));
        // Only two messages were shown, so the failed action presented nothing.
        Assert.Equal(new[] { "up:a,b", "none:" }, s.Shown);
    }

    [Fact]
    public async Task Methods()
    {
        var acquire = await Call<AcquirePrintJobAction>(AcquirePrintJobAction.CreatePayload("j", "t"), e => new(e));
        Assert.Equal(("j", "t"), (acquire.PrintJobId, acquire.TenantId));
        var check = await Call<CheckDeviceConnectivityAction>(CheckDeviceConnectivityAction.CreatePayload(new[] { "d1", "d2" }, "t"), e => new(e));
        Assert.Equal(new[] { "d1", "d2" }, check.DeviceIds);
        Assert.Equal("t", check.TenantId);
        // Byte arrays pass through Newtonsoft JSON as Base64 strings; the values near both ends of
        // the byte range check that they come back intact.
        byte[] key = { 1, 2, 255 }, iv = { 0, 9 };
        var release = await Call<ReleasePrintJobAction>(ReleasePrintJobAction.CreatePayload("d", "j", "o", "t", key, iv), e => new(e));
        Assert.Equal(("d", "j", "o", "t"), (release.DeviceId, release.PrintJobId, release.OriginalPrintJobId, release.TenantId));
        Assert.Equal(key, release.SymmetricKey);
        Assert.Equal(iv, release.InitializationVector);
    }
}
