namespace Talmevio.DataAccess.Abstractions
{
    /// <summary>
    /// Base of every entity kept in the document store.
    /// </summary>
    public abstract class CosmosDataEntity
    {
    }
}
