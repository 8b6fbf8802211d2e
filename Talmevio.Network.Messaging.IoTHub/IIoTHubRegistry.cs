/*
 * Declares registry access: registering a client id or fetching the key it already has, and
 * narrowing given client ids to those currently connected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talmevio.Network.Messaging.IoTHub
{
    public interface IIoTHubRegistry
    {
        Task<string> AddOrGetClientRegistration(string clientId);
        Task<IEnumerable<string>> GetConnectedClients(IEnumerable<string> clientIds, Func<IEnumerable<string>, bool> condition);
    }
}
