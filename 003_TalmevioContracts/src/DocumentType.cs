namespace Talmevio.Contracts
{
    /// <summary>
    /// Values are implicit except Printer, which resets the count, so the names after it follow on
    /// from 2.
    /// </summary>
    public enum DocumentType
    {
        Undefined,
        Tenant,
        AccountingData,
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
