namespace Talmevio.Contracts
{
    // ReSharper disable once InconsistentNaming
    public enum PricePlans
    {
        /// <summary>
        /// Values are implicit, from 0, so their order is part of the stored contract.
        /// </summary>
        Small,
        Medium,
        Large,
        XLarge
    }
}
