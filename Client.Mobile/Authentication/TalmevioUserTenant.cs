namespace Client.Mobile.Authentication
{
    /// <summary>
    /// A tenant the signed-in user may switch to.
    /// </summary>
    public class TalmevioUserTenant
    {
        public string TenantId { get; set; }

        public string TenantName { get; set; }
    }
}
