namespace Client.Mobile.Views
{
    /// <summary>
    /// Numeric values follow the tab order, so reordering changes which page an index opens.
    /// </summary>
    public enum Tab
    {
        /// <summary>
        /// Represents the Pending jobs page.
        /// </summary>
        PENDING_JOBS_PAGE = 0,

        /// <summary>
        /// Represents the QR scanner page.
        /// </summary>
        QR_SCANNER_PAGE = 1,

        /// <summary>
        /// Represents the user account page.
        /// </summary>
        ACCOUNT_PAGE = 2
    }
}
