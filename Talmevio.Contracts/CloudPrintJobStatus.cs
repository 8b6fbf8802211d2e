/*
 * Job statuses with spaced, explicit values: progress stages run from 10 to 90, end results from
 * 210 to 260, and Accounted is 400, so numeric order puts every stage before every end result.
 */
namespace Talmevio.Contracts
{
    // ReSharper disable once InconsistentNaming
    public enum CloudPrintJobStatus
    {
        Unknown = 0,
        Created = 10,
        Initiated = 20,
        Uploaded = 30,
        AsposeProcessed = 40,
        CompartProcessed = 50,
        ClientsDiscovered = 60,
        WaitingForClients = 70,
        Ready = 80,
        EstablishConnection = 85,
        Commenced = 90,
        Printed = 210,
        Expired = 220,
        UserAborted = 230,
        AdminAborted = 240,
        Denied = 250,
        Failed = 260,
        Accounted = 400
    }
}
