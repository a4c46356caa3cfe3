/*
 * Names two authorization schemes, IuguAuth 0 and NFEioAuth 1 by position.
 */
namespace Melsano.Signer.Site.Authorization;

public enum AuthorizationSpecifier
{
    IuguAuth,
    NFEioAuth
}
