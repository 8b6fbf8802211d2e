/*
 * Describes a failed IPP scan by its time, error code and error message.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class IppScanFailedEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
