namespace Client.Mobile.Authentication
{
    /// <summary>
    /// A token accessor registered by the kind of token it gives.
    /// </summary>
    public interface ITokenAccessor<T> : ITokenAccessor
    {
    }
}
