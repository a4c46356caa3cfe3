/*
 * Declares two authorization specifiers, IuguAuth and NFEioAuth, with implicit values 0 and 1.
 */
namespace Melsano.Signer.Site.Authorization
{
    public enum AuthorizationSpecifier
    {
        IuguAuth,
        NFEioAuth,
    }
}
