/*
 * Contract supplying the current data identifier and tenant id without taking arguments.
 */
namespace Talmevio.Abstractions
{
    public interface IGryphonPropertyAccessor
    {
        string GetDataIdentifier();

        string GetTenantId();
    }
}
