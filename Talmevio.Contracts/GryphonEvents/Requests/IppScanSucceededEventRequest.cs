/*
 * Describes a successful IPP scan by its time and job identifier.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class IppScanSucceededEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string JobId { get; set; }
    }
}
