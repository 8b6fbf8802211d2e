/*
 * Accounting outcomes with implicit values 0 to 6, in declared order.
 */
namespace Talmevio.Contracts
{
    public enum AccountingStatus
    {
        Printed,
        CancelledByUser,
        Expired,
        CancelledByAdmin,
        Failed,
        Unknown,
        Denied
    }
}
