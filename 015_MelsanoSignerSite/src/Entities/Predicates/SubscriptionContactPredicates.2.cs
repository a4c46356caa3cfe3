/*
 * Builds LINQ expression trees for searching subscription contacts and for merging participant
 * search results. TermMatcher combines prefix tests on the raw term and on the cleaned term with
 * an optional all-words description test, composed with LinqKit's PredicateBuilder. The two static
 * expressions give a key to group participants by and a numeric rank from their origin.
 */
using System.Linq.Expressions;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Classes;
using LinqKit;

namespace Melsano.Signer.Site.Entities.Predicates;

public static class SubscriptionContactPredicates
{
    /// <summary>
    /// Priority for users which are explicitly part of the organization:
    /// 0 for registered,
    /// 1 for unregistered.
    /// </summary>
    private const int PriorityOrganizationUser = 0;
    private const int PriorityExternalOrganizationUser = 1;

    /// <summary>
    /// Priority for imported contacts: 2.
    /// </summary>
    private const int PriorityContact = 2;

    /// <summary>
    /// The raw term matches the start of the name, the start of any later word in the name (through
    /// the leading space), and the start of the email. The term with special characters removed
    /// matches the start of the identifier and the phone.
    /// </summary>
    public static Expression<Func<SubscriptionContact, bool>> TermMatcher(string term)
    {
        string normal = term.RemoveSpecialCharacters();

        var topLevel = PredicateBuilder.New<SubscriptionContact>(e =>
            e.Name.StartsWith(term)
            || e.Name.Contains(" " + term)
            || e.EmailAddress.StartsWith(term)
            || e.Identifier.StartsWith(normal)
            || e.Phone.StartsWith(normal)
        );

        var descriptionPredicate = PredicateBuilder.New<SubscriptionContact>();
        var hasDescriptionCondition = false;

        // Splitting on a null separator array splits on whitespace, and RemoveEmptyEntries drops
        // the gaps left by repeated spaces.
        foreach (var word in term.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries))
        {
            var normalizedWord = word.NormalizeForSearch();
            if (string.IsNullOrEmpty(normalizedWord))
                continue;

            // normalizedWord is declared inside the loop, so each lambda captures its own word,
            // and the words are ANDed together.
            descriptionPredicate = descriptionPredicate.And(e => e.DescriptionNormalized.Contains(normalizedWord));
            hasDescriptionCondition = true;
        }

        // The description group is ORed in only when at least one word added a condition, so a
        // bare starter never joins the top-level predicate.
        if (hasDescriptionCondition)
        {
            topLevel = topLevel.Or(descriptionPredicate);
        }

        return topLevel;
    }

    /// <summary>
    /// Uses the email when it is present and the identifier otherwise, so participants with the
    /// same value share a key.
    /// </summary>
    public static readonly Expression<Func<ParticipantSearchItem, string>> DeduplicationKeyExpr =
        p => p.EmailAddress ?? p.Identifier;

    /// <summary>
    /// RecipientRegistered gives 0, RecipientExternal gives 1, and every other origin gives 2.
    /// </summary>
    public static readonly Expression<Func<ParticipantSearchItem, int>> OriginPriorityRankExpr =
        p => (int)p.Origin == (int)ParticipantOrigin.RecipientRegistered ? PriorityOrganizationUser :
             (int)p.Origin == (int)ParticipantOrigin.RecipientExternal   ? PriorityExternalOrganizationUser :
                                                                            PriorityContact;
}
