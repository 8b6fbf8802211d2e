using System.Collections.Generic;
using System.Linq;

namespace Client.Mobile.Authentication
{
    /// <summary>
    /// The user's tenants and the active one. They are static, so every instance shares them, as
    /// XamarinUserTokenAccessor shares its tokens; with no active tenant, or one no longer in the
    /// list, the first tenant is active.
    /// </summary>
    public class ActiveTenantAccessor : IActiveTenantAccessor
    {
        private static List<TalmevioUserTenant> _tenants = new List<TalmevioUserTenant>();
        private static string _currentTenantId;

        public IEnumerable<TalmevioUserTenant> Tenants => _tenants;

        public string CurrentTenantId =>
            _tenants.Any(t => t.TenantId == _currentTenantId) ? _currentTenantId : _tenants.FirstOrDefault()?.TenantId;

        public void SetTenants(IEnumerable<TalmevioUserToken> talmevioUserTokens)
        {
            _tenants = (talmevioUserTokens ?? Enumerable.Empty<TalmevioUserToken>())
                .Select(t => new TalmevioUserTenant { TenantId = t.TenantId, TenantName = t.TenantName })
                .ToList();
        }

        public void ChangeCurrentTenant(string tenantId)
        {
            _currentTenantId = tenantId;
        }
    }
}
