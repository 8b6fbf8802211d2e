/*
 * Describes a successful embedded undeployment by its time and job identifier.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class EmbeddedUnDeploymentSucceededEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string JobId { get; set; }
    }
}
