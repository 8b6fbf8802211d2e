// Stand-in for the IoT Hub SDK packages (Microsoft.Azure.Devices and Microsoft.Azure.Devices.Client),
// which no registry serves: the errors the hub's answers turn into.
using System;

namespace Microsoft.Azure.Devices.Common.Exceptions
{
    /// <summary>
    /// A service call the hub refused.
    /// </summary>
    public class IotHubException : Exception
    {
        public IotHubException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The device is not registered, or not online for a direct method.
    /// </summary>
    public class DeviceNotFoundException : IotHubException
    {
        public DeviceNotFoundException(string message) : base(message)
        {
        }
    }

    public class DeviceAlreadyExistsException : IotHubException
    {
        public DeviceAlreadyExistsException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.Azure.Devices.Client.Exceptions
{
    /// <summary>
    /// A device call the hub refused.
    /// </summary>
    public class IotHubException : Exception
    {
        public IotHubException(string message) : base(message)
        {
        }
    }

    public class DeviceNotFoundException : IotHubException
    {
        public DeviceNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The device's key does not match the one the hub keeps for it.
    /// </summary>
    public class UnauthorizedException : IotHubException
    {
        public UnauthorizedException(string message) : base(message)
        {
        }
    }
}
