/*
 * Keeps the tenant list built from per-tenant user tokens and which tenant id is current.
 */
using System.Collections.Generic;

namespace Client.Mobile.Authentication
{
    public interface IActiveTenantAccessor
    {
        IEnumerable<TalmevioUserTenant> Tenants { get; }
        string CurrentTenantId { get; }
        void SetTenants(IEnumerable<TalmevioUserToken> talmevioUserTokens);
        void ChangeCurrentTenant(string tenantId);
    }
}
