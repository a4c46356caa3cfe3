/*
 * Builds LINQ expressions for searching subscription contacts and for ordering the participant
 * results. The term matcher matches names, email, phone, description words and identifiers, but
 * checks identifiers only when IdentifierSearchPolicy judges the term identifier-like. The
 * deduplication key and origin rank expressions work on participant search items.
 */
using System.Linq;
using System.Linq.Expressions;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Classes;
using LinqKit;

namespace Melsano.Signer.Site.Entities.Predicates;

public static class SubscriptionContactPredicates
{
    private const int PriorityOrganizationUser = 0;
    private const int PriorityExternalOrganizationUser = 1;
    private const int PriorityContact = 2;
    
    /// <summary>
    /// Names match at the start or after a space; identifiers match by prefix of the normalized
    /// term, and only when the stored type code is searchable or, for a null code, when
    /// searchDefaultIdentifier is set.
    /// </summary>
    public static Expression<System.Func<SubscriptionContact, bool>> TermMatcher(string term, bool searchDefaultIdentifier)
    {
        var normal = term.RemoveSpecialCharacters();
        var searchIdentifier = IdentifierSearchPolicy.IsIdentifierSearchTerm(term, normal);
        var searchableCodes = IdentifierSearchPolicy.SearchableTypeCodes;

        var identifierPredicate = PredicateBuilder.New<SubscriptionContact>(e =>
            e.Name.StartsWith(term)
            || e.Name.Contains(" " + term)
            || e.EmailAddress.StartsWith(term)
            || (searchIdentifier
                && e.Identifier.StartsWith(normal)
                && (e.IdentifierTypeCode == null ? searchDefaultIdentifier : searchableCodes.Contains(e.IdentifierTypeCode)))
            || e.Phone.StartsWith(normal));

        // Collects one condition per word, combined with And, so a contact's normalized
        // description must contain every word.
        var descriptionWords = PredicateBuilder.New<SubscriptionContact>(false);
        var hasDescriptionWords = false;

        // A null separator array splits on whitespace, and empty entries are dropped.
        foreach (var word in term.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var normalizedWord = word.NormalizeForSearch();

            if (string.IsNullOrEmpty(normalizedWord))
                continue;

            descriptionWords = descriptionWords.And(e => e.DescriptionNormalized.Contains(normalizedWord));
            hasDescriptionWords = true;
        }

        // The description condition is added only if at least one word survived normalization.
        if (hasDescriptionWords)
            identifierPredicate = identifierPredicate.Or(descriptionWords);

        return identifierPredicate;
    }

    /// <summary>
    /// Rows with an email are keyed by email, others by identifier.
    /// </summary>
    public static readonly Expression<System.Func<ParticipantSearchItem, string>> DeduplicationKeyExpr =
        p => p.EmailAddress ?? p.Identifier;

    /// <summary>
    /// Maps organization users to 0, external organization users to 1 and any other origin to 2.
    /// </summary>
    public static readonly Expression<System.Func<ParticipantSearchItem, int>> OriginPriorityRankExpr =
        p => p.Origin == ContactOrigin.OrganizationUser ? PriorityOrganizationUser
            : p.Origin == ContactOrigin.ExternalOrganizationUser ? PriorityExternalOrganizationUser
            : PriorityContact;
}
