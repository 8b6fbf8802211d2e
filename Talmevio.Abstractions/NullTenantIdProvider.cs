/*
 * A tenant provider that changes nothing: replacing returns null as the previous tenant id, and
 * restoring does nothing.
 */
namespace Talmevio.Abstractions
{
    public class NullTenantIdProvider : ITenantIdProvider
    {
        public string ReplaceCurrentTenantId(string tenantId)
        {
            return null;
        }

        public void RestorePreviousTenantId(string tenantId)
        { }
    }
}
