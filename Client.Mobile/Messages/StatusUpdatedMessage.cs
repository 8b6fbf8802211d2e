using Talmevio.Contracts;

namespace Client.Mobile.Messages
{
    /// <summary>
    /// A print job's new status, sent to the pages that list it; OriginalJobId is set for a kept
    /// copy.
    /// </summary>
    public class StatusUpdatedMessage
    {
        public string PrintJobId { get; set; }

        public string OriginalJobId { get; set; }

        public DisplayPrintJobStatus NewStatus { get; set; }
    }
}
