namespace Client.Mobile.Authentication
{
    /// <summary>
    /// A message handler factory registered by the endpoint it serves.
    /// </summary>
    public interface IMessageHandlerFactory<T> : IMessageHandlerFactory
    {
    }
}
