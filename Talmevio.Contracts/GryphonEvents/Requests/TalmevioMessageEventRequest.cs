/*
 * Carries a titled message, its timestamp and a severity held as free text.
 */
namespace Talmevio.Contracts.GryphonEvents.Requests
{
    using System;

    public class TalmevioMessageEventRequest
    {
        public DateTime Timestamp { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Severity { get; set; }
    }
}
