/*
 * Declares the contract for calling a named method on a connected client by its id, with or
 * without a caller-set timeout, and the result it gives back: a JSON payload and an integer
 * status.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.IoTHub
{
    public interface IIoTHubDirectMethod
    {
        Task<IIoTHubDirectMethodResult> CallMethod(string clientId, MethodPayload payload, TimeSpan timeout, CancellationToken cancellationToken);
        Task<IIoTHubDirectMethodResult> CallMethod(string clientId, MethodPayload payload, CancellationToken cancellationToken);
    }

    public interface IIoTHubDirectMethodResult
    {
        string GetPayloadAsJson();
        int Status { get; }
    }
}
