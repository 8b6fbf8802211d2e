/*
 * Holds the authority, resource URI, client id and return URI for Azure AD sign-in; the values are
 * set once in the constructor and are only readable afterwards.
 */
namespace Client.Mobile.Authentication
{
    public class XamarinAdOptions
    {
        public XamarinAdOptions(string commonAuthority, string authResourceUri, 
            string clientId, string returnUri)
        {
            CommonAuthority = commonAuthority;
            AuthResourceUri = authResourceUri;
            ClientId = clientId;
            ReturnUri = returnUri;
        }
        
        public string CommonAuthority { get; private set; }
        public string AuthResourceUri { get; private set; }
        public string ClientId { get; private set; }
        public string ReturnUri { get; private set; }
    }
}
