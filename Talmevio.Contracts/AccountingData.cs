using System;
using System.Text.Json.Serialization;
using Talmevio.DataAccess.Abstractions;
using Newtonsoft.Json;

namespace Talmevio.Contracts
{
    /// <summary>
    /// Data version 1.3 of the accounting record; bump it when the stored shape changes.
    /// </summary>
    [DataVersion(1, 3)]
    public class AccountingData : DocumentBase, IDataVersion
    {
        public AccountingData()
        {
        }

        /// <summary>
        /// Flattens a print job and the device it ran on into one accounting row. Either argument
        /// may be null, and its fields then stay at their defaults.
        /// </summary>
        public AccountingData(PrintJobData printJobData, Device device, AccountingStatus accountingStatus)
        {
            AccountingStatus = accountingStatus;
            if (printJobData != null)
            {
                PrintJobId = printJobData.Id;
                PrintJobOriginalId = printJobData.OriginalId;
                PrintJobCreated = printJobData.CreationTime;
                PrintJobProcessed = printJobData.ProcessedTime;
                // A job with no completion time is treated as completed when it was created, so
                // PrintJobCompleted is never left at DateTime default.
                PrintJobCompleted = printJobData.CompletionTime ?? printJobData.CreationTime;
                PrintJobDocumentName = printJobData.JobName;
                // Document is read without a null check, so a print job passed here must carry a
                // Document.
                PrintJobDuplex = printJobData.Document.Duplex;
                PrintJobPagesColor = printJobData.Document.PagesColor;
                PrintJobPagesMonochrome = printJobData.Document.PagesMonochrome;
                PrintJobSize = printJobData.Document.Size;
                PrintJobCopies = printJobData.Document.Copies;
                PrintJobFileStoredInCloud = printJobData.FileStoredInCloud;
                if (printJobData.Printer != null)
                {
                    PrinterId = printJobData.Printer.Id;
                    PrinterName = printJobData.Printer.Name;
                    // The printer type is stored as its name so the row stays readable without the
                    // enum.
                    PrinterTypeString = printJobData.Printer.Type.ToString();
                }
                TenantId = printJobData.TenantId;
                UserEmail = printJobData.UserEmail;
                UserDisplayName = printJobData.UserDisplayName;
                // An empty string rather than null marks a job with no known client computer.
                ClientComputerId = printJobData.Client?.ClientId ?? "";
                FailedState = printJobData.FailedState;
                FailedStateInfo = printJobData.FailedStateInfo;
            }
            if (device != null)
            {
                DeviceId = device.Id;
                DeviceName = device.Name;
                DeviceLocation = device.Location;
                DeviceBonjourName = device.BonjourName;
                // A device whose Color is false or unknown cannot print color, so all color pages
                // are billed as monochrome. Example: 3 color and 5 monochrome become 0 color and 8
                // monochrome.
                if (!(device.Color ?? false))
                {
                    PrintJobPagesMonochrome += PrintJobPagesColor;
                    PrintJobPagesColor = 0;
                }
            }
        }

        /// <summary>
        /// The number of copies
        /// </summary>
        public int PrintJobCopies { get; set; }

        /// <summary>
        /// Size of the file
        /// </summary>
        public long PrintJobSize { get; set; }

        /// <summary>
        /// The computer that diplayed Secure print page
        /// </summary>
        public string ClientComputerId { get; set; }

        /// <summary>
        /// Name of the user
        /// </summary>
        public string UserDisplayName { get; set; }

        /// <summary>
        /// Email of the user
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        /// Type of printer
        /// </summary>
        public string PrinterTypeString { get; set; }

        /// <summary>
        /// Location of the device
        /// </summary>
        public string DeviceLocation { get; set; }

        /// <summary>
        /// Bonjour (Aka netbios) name of the device
        /// </summary>
        public string DeviceBonjourName { get; set; }

        /// <summary>
        /// Name of the device
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Id of the device, might not be a DeviceId
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Id of the print job
        /// </summary>
        public string PrintJobId { get; set; }

        /// <summary>
        /// The original id (if cancel-job was used)
        /// </summary>
        public string PrintJobOriginalId { get; set; }

        /// <summary>
        /// When was it started
        /// </summary>
        public DateTime PrintJobCreated { get; set; }

        /// <summary>
        /// When was analyzed
        /// </summary>
        public DateTime? PrintJobProcessed { get; set; }

        /// <summary>
        /// When was it completed
        /// </summary>
        public DateTime PrintJobCompleted { get; set; }

        /// <summary>
        /// Id of the printer
        /// </summary>
        public string PrinterId { get; set; }

        /// <summary>
        /// Name of the printer
        /// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// Name of the document
        /// </summary>
        public string PrintJobDocumentName { get; set; }

        /// <summary>
        /// True if printed on both sides
        /// </summary>
        public bool PrintJobDuplex { get; set; }

        /// <summary>
        /// True if the Uri is a https:// Uri (and not a ipp:// Uri)
        /// </summary>
        public bool PrintJobFileStoredInCloud { get; set; }

        /// <summary>
        /// Accounting state passed in by the caller; it is set even when no print job is given.
        /// </summary>
        public AccountingStatus AccountingStatus { get; set; }

        /// <summary>
        /// Number of color-pages printed
        /// </summary>
        public int PrintJobPagesColor { get; set; }

        /// <summary>
        /// Number of pages printed in monochrome
        /// </summary>
        public int PrintJobPagesMonochrome { get; set; }

        /// <summary>
        /// True if this printjob has been deleted by the user
        /// </summary>
        public bool Deleted { get; set; }
        
        /// <summary>
        /// Enum, the state of the print job when it failed
        /// </summary>
        public CloudPrintJobStatus FailedState { get; set; }

        /// <summary>
        /// In case that the print job fails, this is where we put some more details on exactly what happened - holds ipp server Start/End enum
        /// </summary>
        public string FailedStateInfo { get; set; }

        /// <summary>
        /// The total nr of pages - this is a combination of black and color pages
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int PagesTotal => PrintJobPagesMonochrome + PrintJobPagesColor;

        /// <summary>
        /// Version of this record as read from storage, compared against the DataVersion attribute.
        /// </summary>
        public DataVersion DataVersion { get; set; }

        /// <summary>
        /// Overwrites personal fields and marks the row deleted; page counts, sizes and times are
        /// kept so totals still add up.
        /// </summary>
        public void RedactData(string redactedUserEmail)
        {
            UserEmail = redactedUserEmail;
            UserDisplayName = "Redacted";
            PrintJobDocumentName = "Redacted";
            Deleted = true;
        }
        /// <summary>
        /// A redacted row is recognised by an email with no "@", so the replacement passed to
        /// RedactData must not contain one.
        /// </summary>
        public bool IsRedacted()
        {
            return String.IsNullOrEmpty(UserEmail) || !UserEmail.Contains("@");
        }
    }
}
