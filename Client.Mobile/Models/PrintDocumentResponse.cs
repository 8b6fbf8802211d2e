namespace Client.Mobile.Models
{
    /// <summary>
    /// The printing service's answer to a new job: its id, and where to upload the file.
    /// </summary>
    public class PrintDocumentResponse
    {
        public string PrintJobId { get; set; }

        public string BlobSasUri { get; set; }
    }
}
