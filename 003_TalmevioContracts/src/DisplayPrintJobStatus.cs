namespace Talmevio.Contracts
{
    // ReSharper disable once InconsistentNaming
    public enum DisplayPrintJobStatus
    {
        /// <summary>
        /// Coarse status shown to users. Explicit values keep the stored numbers stable.
        /// </summary>
        Unknown = 0,
        Processing = 10,
        Ready = 20,
        EstablishConnection = 25,
        Printing = 30,
        Printed = 40,
        Failed = 50,
        NotPrinted = 60
    }
}
