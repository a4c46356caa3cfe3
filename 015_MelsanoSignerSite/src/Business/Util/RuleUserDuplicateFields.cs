/*
 * Three fields for rule-user duplicates, numbered by position as User 0, Email 1 and Identifier 2.
 */
namespace Melsano.Signer.Site.Business.Util;

public enum RuleUserDuplicateFields
{
    User, Email, Identifier
}
