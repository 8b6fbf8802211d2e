/*
 * Contracts for swapping the current tenant id and restoring the previous one, and for scoping a
 * temporary tenant id.
 */
namespace Talmevio.Abstractions
{
    public interface ITenantIdProvider
    {
        string ReplaceCurrentTenantId(string tenantId);

        void RestorePreviousTenantId(string tenantId);

    }

    public interface ITemporaryTenantId
    {
        string GetTenantId();

        TemporaryTenantId UseTemporaryTenantId(string tenantId);
    }
}
