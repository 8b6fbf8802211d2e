/*
 * Plain settings holder for client id, authority, return URI and resource URI strings.
 */
namespace Client.Mobile
{
    public class AuthenticationSettings
    {
        public string ClientId { get; set; }

        public string CommonAuthority { get; set; }

        public string ReturnUri { get; set; }

        public string ResourceUri { get; set; }
    }
}
