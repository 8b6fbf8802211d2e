/*
 * Maps a tenant to its data identifier; the shown implementation returns the tenant id unchanged.
 */
namespace Talmevio.Abstractions
{
    public interface IDataIdentifierResolver
    {
        string GetDataIdentifier(string tenantId);
    }

    public class DataIdentifierResolver : IDataIdentifierResolver
    {
        public string GetDataIdentifier(string tenantId)
        {
            return tenantId;
        }
    }
}
