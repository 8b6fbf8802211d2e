namespace Talmevio.Contracts
{
    // ReSharper disable once InconsistentNaming
    public enum DisplayPrintJobStatus
    {
        /// <summary>
        /// Coarse status shown to users. Explicit values keep the stored numbers stable.
        /// </summary>
        Unknown = 0,
        // A job's status only moves up: every stage of printing lies below AttentionRequired and
        // every final status above it.
        New = 2,
        Uploading = 5,
        Processing = 10,
        Ready = 20,
        PrintReady = 21,
        KeptReady = 22,
        EstablishConnection = 25,
        Printing = 30,
        AttentionRequired = 35,
        Printed = 40,
        Failed = 50,
        NotPrinted = 60,
        Succeeded = 70,
        Aborted = 80
    }
}
