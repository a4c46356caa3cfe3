/*
 * Detects rule members that name the same participant twice and reports each affected position.
 * Each member is reduced to a key set: a user id, a trimmed lower-case email, and a map of
 * canonical identifier keys limited to identifier types whose configured mode counts as unique.
 * Every pair is then compared in a fixed precedence: same user id, then a shared identifier key,
 * then the same email. The email match counts only when the configuration or an identifier-less
 * member allows the email to stand for the participant.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melsano.Signer.Site.Business.Util;

public static class RuleUserDuplicateUtil
{
    /// <summary>
    /// Checks every pair, which is quadratic in the member count. The result holds one entry per
    /// member index, field and value.
    /// </summary>
    public static List<RuleUserDuplicate> FindDuplicates(
        List<ParticipantUserModel> ruleUsers,
        IdentifierScopeConfig config,
        bool searchByIdentifierOnlyForUniqueMode)
    {
        var duplicates = new List<RuleUserDuplicate>();

        // A null list or one with fewer than two members can hold no pair, so an empty list is
        // returned.
        if (ruleUsers == null || ruleUsers.Count < 2)
            return duplicates;

        // Keys are computed once per member so the pair loop does not renormalize them each time.
        var keys = ruleUsers.ConvertAll(ruleUser => getKeys(ruleUser, config, searchByIdentifierOnlyForUniqueMode));

        for (int i = 0; i < keys.Count; i++)
        {
            for (int j = i + 1; j < keys.Count; j++)
            {
                var sameParticipantDuplicate = compare(keys[i], keys[j], config);
                if (sameParticipantDuplicate != null)
                {
                    // Both positions are reported. For three members sharing one user id, the
                    // pairs (0,1), (0,2) and (1,2) produce entries for indexes 0, 1 and 2, each
                    // added only once.
                    addDuplicate(duplicates, i, sameParticipantDuplicate);
                    addDuplicate(duplicates, j, sameParticipantDuplicate);
                }
            }
        }

        return duplicates;
    }

    private static void addDuplicate(List<RuleUserDuplicate> duplicates, int index, RuleUserDuplicate duplicate)
    {
        // This skips a repeat when the same member matches several others on an identical field
        // and value.
        if (duplicates.Any(d => d.Index == index && d.Field == duplicate.Field && d.Value == duplicate.Value))
            return;

        duplicates.Add(new RuleUserDuplicate
        {
            Index = index,
            Field = duplicate.Field,
            Value = duplicate.Value
        });
    }

    /// <summary>
    /// Returns null when the two members are not judged to be the same participant.
    /// </summary>
    private static RuleUserDuplicate compare(ParticipantKeys first, ParticipantKeys second,
        IdentifierScopeConfig config)
    {
        // The null check stops two members without a user id from matching each other. The
        // reported value is the normalized email when there is one, otherwise the id text.
        if (first.UserId != null && first.UserId == second.UserId)
        {
            return new RuleUserDuplicate
            {
                Field = RuleUserDuplicateFields.User,
                Value = first.Email ?? first.UserId.ToString()
            };
        }

        // This finds the first key present in both maps. Keys are strings, so FirstOrDefault
        // yields null when nothing is shared. The reported value is the first member's raw
        // identifier, not the canonical form.
        var identifierKey = first.UniqueIdentifiers.Keys.FirstOrDefault(second.UniqueIdentifiers.ContainsKey);
        if (identifierKey != null)
        {
            return new RuleUserDuplicate
            {
                Field = RuleUserDuplicateFields.Identifier,
                Value = first.UniqueIdentifiers[identifierKey]
            };
        }

        // Blank emails were normalized to null, so they never count as a match.
        if (first.Email == null || first.Email != second.Email)
            return null;

        if (!emailResolvesTheParticipant(first, second, config))
            return null;

        return new RuleUserDuplicate
        {
            Field = RuleUserDuplicateFields.Email,
            Value = first.Email
        };
    }

    /// <summary>
    /// An equal email settles identity when multiple identifiers or disabled sync are configured,
    /// or when either member has no unique identifier to tell them apart.
    /// </summary>
    private static bool emailResolvesTheParticipant(ParticipantKeys first, ParticipantKeys second,
        IdentifierScopeConfig config)
    {
        return config.EnableMultipleIdentifiersPerUser
               || config.DisableGrantIdIdentifierSync
               || first.UniqueIdentifiers.Count == 0
               || second.UniqueIdentifiers.Count == 0;
    }

    private static ParticipantKeys getKeys(ParticipantUserModel ruleUser, IdentifierScopeConfig config,
        bool searchByIdentifierOnlyForUniqueMode)
    {
        var keys = new ParticipantKeys
        {
            UserId = ruleUser.Id,
            Email = normalizeEmail(ruleUser.Email)
        };

        // Blank values and identifiers whose mode does not resolve a user add no key.
        foreach (var (type, value) in getCandidateIdentifiers(ruleUser, config))
        {
            if (string.IsNullOrWhiteSpace(value))
                continue;

            var mode = config.GetModeForType(type);

            if (!identifierResolvesUser(mode, searchByIdentifierOnlyForUniqueMode))
                continue;

            // The key combines the type and the canonical value, so "ab-1" and "AB 1" of the same
            // type collide, while the same value under another type does not.
            var key = $"{type}|{canonicalize(value)}";

            // When one member repeats a key, the first raw value is kept.
            if (!keys.UniqueIdentifiers.ContainsKey(key))
                keys.UniqueIdentifiers.Add(key, value);
        }

        return keys;
    }

    /// <summary>
    /// In strict mode only the exact Unique mode qualifies; otherwise the decision is left to
    /// IsUnique.
    /// </summary>
    private static bool identifierResolvesUser(CountryIdentifierModes mode, bool searchByIdentifierOnlyForUniqueMode)
    {
        return searchByIdentifierOnlyForUniqueMode
            ? mode == CountryIdentifierModes.Unique
            : mode.IsUnique();
    }

    private static IEnumerable<(IdentifierTypes type, string value)> getCandidateIdentifiers(
        ParticipantUserModel ruleUser,
        IdentifierScopeConfig config)
    {
        // The primary identifier always comes first, with its type defaulting to the configured
        // default type.
        yield return (ruleUser.IdentifierType ?? config.GetDefaultIdentifierType(), ruleUser.Identifier);

        // Extra identifiers are only considered when multiple identifiers per user are enabled and
        // the list is present.
        if (!config.EnableMultipleIdentifiersPerUser)
            yield break;

        if (ruleUser.Identifiers == null)
            yield break;

        foreach (var identifier in ruleUser.Identifiers)
            yield return (identifier.Type, identifier.Value);
    }

    private static string normalizeEmail(string email)
    {
        return string.IsNullOrWhiteSpace(email) ? null : email.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Keeps only letters and digits, in upper case. For example, "12.345-6x" becomes "123456X".
    /// </summary>
    private static string canonicalize(string identifier)
    {
        var builder = new StringBuilder(identifier.Length);

        foreach (var character in identifier)
        {
            if (char.IsLetterOrDigit(character))
                builder.Append(char.ToUpperInvariant(character));
        }

        return builder.ToString();
    }

    private class ParticipantKeys
    {
        public Guid? UserId { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The map goes from canonical key to the raw value, which is used in the duplicate report.
        /// </summary>
        public Dictionary<string, string> UniqueIdentifiers { get; } = new();
    }
}
