namespace Client.Mobile.Models
{
    /// <summary>
    /// Marks the directory's Graph API endpoint for IMessageHandlerFactory.
    /// </summary>
    public class GraphApi
    {
    }

    /// <summary>
    /// Marks the configuration service's endpoint for IMessageHandlerFactory.
    /// </summary>
    public class Configuration
    {
    }
}
