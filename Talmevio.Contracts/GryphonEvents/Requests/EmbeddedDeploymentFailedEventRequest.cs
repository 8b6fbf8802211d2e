/*
 * Describes a failed embedded deployment by time, job identifier, error code and error message.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class EmbeddedDeploymentFailedEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string JobId { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
