/*
 * Builds expression-tree predicates over User for LINQ queries; values captured by the lambdas go
 * into the query. Most matchers use Contains for partial matches, while PhoneMatcher and
 * ExactNonSearchableIdentifierMatcher compare for equality. The search matchers look only at
 * identifiers whose type code is in IdentifierSearchPolicy.SearchableTypeCodes.
 * ExactNonSearchableIdentifierMatcher looks only at non-deleted identifiers outside that set and
 * also requires an exact email match. IdentifierMatcher picks its predicate from the scope config:
 * with multiple identifiers per user it searches secondary identifiers, otherwise the primary
 * Identifier if that is searchable, otherwise a predicate that matches no user.
 */
using System.Linq.Expressions;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Entities.Predicates;

/// <summary>
/// User predicates.
/// </summary>
public static class UserPredicates
{
    /// <summary>
    /// Returns a predicate that matches any user with name, social name, email or identifier containing term.
    /// </summary>
    /// <remarks>
    /// A global search is performed using the provided term. 
    /// Returns users whose name, email address, or identifier contain the specified term. 
    /// The search accepts partial matches.
    /// </remarks>
    /// <param name="term">The term to search for.</param>
    /// <param name="searchDefaultIdentifier">Whether to include the primary identifier in the search scope.</param>
    /// <param name="searchSocialName">Whether to include SocialName field in the search scope.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> TermMatcher(string term, bool searchDefaultIdentifier, bool searchSocialName = false)
    {
        // Identifiers are compared against this stripped form, while name, social name and email
        // use the raw term.
        var normalized = term.RemoveSpecialCharacters();
        // This is decided once from both forms of the term. When it is false, both identifier
        // clauses below drop out and only name, social name and email can match.
        var searchIdentifiers = IdentifierSearchPolicy.IsIdentifierSearchTerm(term, normalized);
        // The expression captures this local, so the whole term search uses one set of searchable
        // type codes.
        var searchableTypeCodes = IdentifierSearchPolicy.SearchableTypeCodes;

        // && binds tighter than ||, so each flag gates only its own clause. With searchIdentifiers
        // and searchSocialName both false, a term matches only on Name or EmailAddress. The
        // primary Identifier also needs searchDefaultIdentifier, while secondary identifiers need
        // only searchIdentifiers and a searchable type code.
        return u => u.Name.Contains(term) ||
                    searchSocialName && u.SocialName.Contains(term) ||
                    u.EmailAddress.Contains(term) ||
                    searchIdentifiers && searchDefaultIdentifier && u.Identifier.Contains(normalized) ||
                    searchIdentifiers && u.Identifiers.Any(i => searchableTypeCodes.Contains(i.TypeCode) && i.Value.Contains(normalized));

    }

    /// <summary>
    /// Returns a predicate that matches any user with name or social name containing name.
    /// </summary>
    /// <remarks>
    /// The search accepts partial matches.
    /// </remarks>
    /// <param name="name">The term to search for.</param>
    /// <param name="searchSocialName">Whether to include SocialName field in the search scope.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> NameMatcher(string name, bool searchSocialName = false)
        => u => u.Name.Contains(name) || searchSocialName && u.SocialName.Contains(name);

    /// <summary>
    /// Returns a predicate that matches any user with email containing term.
    /// </summary>
    /// <param name="email">The email to search for.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> EmailMatcher(string email)
        => u => u.EmailAddress.Contains(email);

    /// <summary>
    /// Returns a predicate that matches any user with identifier containing term.
    /// </summary>
    /// <param name="identifier">The term to search for.</param>
    /// <param name="identifierScopeConfig">The identifier scope configuration.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> IdentifierMatcher(string identifier, IdentifierScopeConfig identifierScopeConfig)
        => (identifierScopeConfig.EnableMultipleIdentifiersPerUser, identifierScopeConfig.IsDefaultIdentifierSearchable()) switch
        {
            (true, _) => u => u.Identifiers.Any(i =>
                IdentifierSearchPolicy.SearchableTypeCodes.Contains(i.TypeCode) &&
                i.Value.Contains(identifier)),
            (false, true) => u => u.Identifier.Contains(identifier),
            _ => u => false
        };

    /// <summary>
    /// Returns a predicate that matches any user with identifier containing any of the values.
    /// <remarks>
    /// The identifier is considered according to the scope setting.
    /// </remarks>
    /// </summary>
    /// <param name="defaultIdentifier">The primary identifier search value.</param>
    /// <param name="searchDefaultIdentifier">Whether to include the primary identifier in the search scope.</param>
    /// <param name="secondaryIdentifiers">The secondary identifiers search scope.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> SearchableIdentifierMatcher(string defaultIdentifier, bool searchDefaultIdentifier, List<string> secondaryIdentifiers)
        => u => searchDefaultIdentifier && u.Identifier.Contains(defaultIdentifier) ||
                secondaryIdentifiers.Count > 0 && u.Identifiers.Any(i =>
                    IdentifierSearchPolicy.SearchableTypeCodes.Contains(i.TypeCode) && secondaryIdentifiers.Any(v => i.Value.Contains(v)));

    /// <summary>
    /// Returns a predicate that matches any non searchable identifiers with user email address and any identifier value in the scope.
    /// <remarks>
    /// Only identifiers with a non-searchable type (data) are considered. When DefaultIdentifier its considered so without requiring the multiple identifiers per user.
    /// </remarks>
    /// </summary>
    /// <param name="emailAddress">The email address.</param>
    /// <param name="matchDefaultIdentifier">Whether to include the primary identifier in the search scope.</param>
    /// <param name="values">The primary and secondary identifiers search scope.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> ExactNonSearchableIdentifierMatcher(string emailAddress, bool matchDefaultIdentifier, List<string> values)
        => u => u.EmailAddress == emailAddress && (
                    matchDefaultIdentifier && values.Contains(u.Identifier) ||
                    u.Identifiers.Any(i => i.DeleteDateUtc == null &&
                                           !IdentifierSearchPolicy.SearchableTypeCodes.Contains(i.TypeCode) &&
                                           values.Contains(i.Value)));

    /// <summary>
    /// Returns a predicate that matches any user with phone number containing phone.
    /// </summary>
    /// <param name="phone">The phone number to search for.</param>
    /// <returns></returns>
    public static Expression<Func<User, bool>> PhoneMatcher(string phone)
    {
        // The input phone is normalized once, before the expression is built.
        var normalized = phone.NormalizePhone();
        // This is exact equality, not Contains: a user matches only if the stored Phone equals the
        // normalized input.
        return u => u.Phone == normalized;
    }
}
