using System;
using Talmevio.DataAccess.Abstractions;

namespace Talmevio.Contracts
{
    /// <summary>
    /// A print job as the service keeps it: who sent what to which printer, and where it stands.
    /// </summary>
    public class PrintJobData : DocumentBase
    {
        /// <summary>
        /// The job this one was copied from (a kept copy or a re-submitted job), else null.
        /// </summary>
        public string OriginalId { get; set; }

        public string JobName { get; set; }

        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Same as CreationTime, under the name the job lists sort by.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime Created => CreationTime;

        public DateTime? ProcessedTime { get; set; }

        public DateTime? CompletionTime { get; set; }

        /// <summary>
        /// After this time the job can no longer be released.
        /// </summary>
        public DateTime ExpirationTime { get; set; }

        public PrintJobDocument Document { get; set; } = new PrintJobDocument();

        public bool FileStoredInCloud { get; set; }

        public Printer Printer { get; set; }

        public string UserEmail { get; set; }

        public string UserDisplayName { get; set; }

        public ClientComputer Client { get; set; }

        public CloudPrintJobStatus FailedState { get; set; }

        public string FailedStateInfo { get; set; }

        public DisplayPrintJobStatus DisplayStatus { get; set; }
    }

    /// <summary>
    /// The printed document's properties as found when the job was processed.
    /// </summary>
    public class PrintJobDocument
    {
        public bool Duplex { get; set; }

        public int PagesColor { get; set; }

        public int PagesMonochrome { get; set; }

        public long Size { get; set; }

        public int Copies { get; set; } = 1;
    }
}
