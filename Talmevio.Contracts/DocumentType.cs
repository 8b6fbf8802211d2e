namespace Talmevio.Contracts
{
    /// <summary>
    /// Values are implicit except Printer, which resets the count, so the names after it follow on
    /// from 2, and AccountingData, which takes the next free value so that it shares none.
    /// </summary>
    public enum DocumentType
    {
        Undefined,
        Tenant,
        AccountingData = 12,
        Printer = 2,
        Printing,
        Device,
        Driver,
        AuditLog,
        User,
        RedactedUser,
        Notification,
        License,
        SigningKey
    }
}
