/*
 * Lists the Azure regions a resolver can name; WestEurope is zero.
 */
namespace Talmevio.Abstractions
{
    public enum AzureRegionName
    {
        WestEurope = 0,
        CentralUS,
    }
}
