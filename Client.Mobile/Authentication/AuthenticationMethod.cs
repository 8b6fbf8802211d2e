/*
 * Tells whether sign-in reused cached credentials silently or prompted the user.
 */
namespace Client.Mobile.Authentication
{
    public enum AuthenticationMethod
    {
        SILENT,
        INTERACTIVE
    }
}
