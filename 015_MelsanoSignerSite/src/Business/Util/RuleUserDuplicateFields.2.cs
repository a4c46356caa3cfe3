/*
 * Enumerates three fields, User, Email and Identifier, numbered 0 to 2 in declaration order.
 */
namespace Melsano.Signer.Site.Business.Util
{
    public enum RuleUserDuplicateFields
    {
        User,
        Email,
        Identifier,
    }
}
