/*
 * Resolves the Azure region that applies. The one implementation ignores the tenant and reads the
 * AZURE_REGION_NAME environment variable on every call.
 */
namespace Talmevio.Abstractions
{
    public interface IAzureIsolatedRegionResolver
    {
        AzureRegionName GetAzureRegionNameForLocation();
    }

    public interface IAzureRegionResolver
    {
        AzureRegionName GetAzureRegionNameForTenant(string tenantId);
    }

    public class AzureIsolatedRegionResolver : IAzureIsolatedRegionResolver, IAzureRegionResolver
    {
        public AzureRegionName GetAzureRegionNameForTenant(string tenantId)
        {
            return GetAzureRegionNameForLocation();
        }

        public AzureRegionName GetAzureRegionNameForLocation()
        {
            // The parse ignores case, so "westeurope" gives WestEurope; a numeric string such as
            // "1" also parses, giving CentralUS.
            if (System.Enum.TryParse(System.Environment.GetEnvironmentVariable("AZURE_REGION_NAME"), true, out AzureRegionName name))
            {
                return name;
            }

            // An unset or unparsable variable throws instead of falling back to a default region.
            throw new System.Exception("AZURE_REGION_NAME missing can not resolve Azure region");
        }
    }
}
