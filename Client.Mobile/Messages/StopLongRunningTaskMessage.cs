namespace Client.Mobile.Messages
{
    /// <summary>
    /// Asks the platform to stop the background status task.
    /// </summary>
    public class StopLongRunningTaskMessage
    {
    }
}
