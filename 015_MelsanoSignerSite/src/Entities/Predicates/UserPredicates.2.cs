/*
 * Builds user filter expressions for search by name, email, identifier and phone. The text fields
 * use substring matching and the phone uses exact equality.
 */
using System.Linq.Expressions;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Entities.Predicates;

public static class UserPredicates
{
    public static Expression<Func<User, bool>> NameMatcher(string name)
    {
        // Returned as an expression tree so a query provider can translate it, with the search
        // text captured into the tree.
        return u => u.Name.Contains(name);
    }

    public static Expression<Func<User, bool>> EmailMatcher(string email)
    {
        return u => u.EmailAddress.Contains(email);
    }

    public static Expression<Func<User, bool>> IdentifierMatcher(string identifier, bool isMultipleIdentifiers)
    {
        if (isMultipleIdentifiers)
        {
            // In this case a user matches when any of its identifier values contains the text.
            return u => u.Identifiers.Any(i => i.Value.Contains(identifier));
        }

        return u => u.Identifier.Contains(identifier);
    }

    public static Expression<Func<User, bool>> PhoneMatcher(string phone)
    {
        // The phone is normalized once outside the lambda, so a stored Phone must equal the
        // normalized value exactly.
        var normalized = phone.NormalizePhone(false);
        return u => u.Phone == normalized;
    }
}
