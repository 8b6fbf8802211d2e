/*
 * Reports an invalid certificate at a device, with time, device identifier and URL, error message
 * and user name.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class InvalidCertificateEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string DeviceId { get; set; }

        public string DeviceUrl { get; set; }

        public string ErrorMessage { get; set; }

        public string UserName { get; set; }
    }
}
