/*
 * Carries details of a failed driver upload: time, file name, error code, error message and user
 * name.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class DriverUploadFailedEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string DriverFileName { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string UserName { get; set; }
    }
}
