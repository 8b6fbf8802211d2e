/*
 * Scopes a tenant id: the constructor swaps it in through the provider and keeps the id it
 * replaced, and Dispose hands that previous id back.
 */
using System;

namespace Talmevio.Abstractions
{
    public class TemporaryTenantId : IDisposable
    {
        readonly ITenantIdProvider _tenantIdProvider;
        readonly string _previousTenantId;

        public TemporaryTenantId(string tenantId, ITenantIdProvider tenantIdProvider)
        {
            _tenantIdProvider = tenantIdProvider;
            // The swap happens in the constructor, so it is in effect before the body of a using
            // block runs.
            _previousTenantId = _tenantIdProvider.ReplaceCurrentTenantId(tenantId);
        }

        public void Dispose()
        {
            // Exceptions from the restore are swallowed, so Dispose does not throw.
            try
            {
                _tenantIdProvider.RestorePreviousTenantId(_previousTenantId);
            } catch { }
        }
    }
}
