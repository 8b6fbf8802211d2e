/*
 * Describes a failed embedded undeployment by time, job identifier, error code and error message.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class EmbeddedUnDeploymentFailedEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string JobId { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
