/*
 * Describes a successful embedded deployment by its time and job identifier.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class EmbeddedDeploymentSucceededEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string JobId { get; set; }
    }
}
