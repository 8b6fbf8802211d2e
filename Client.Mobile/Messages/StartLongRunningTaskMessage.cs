namespace Client.Mobile.Messages
{
    /// <summary>
    /// Asks the platform to start the background status task.
    /// </summary>
    public class StartLongRunningTaskMessage
    {
    }
}
