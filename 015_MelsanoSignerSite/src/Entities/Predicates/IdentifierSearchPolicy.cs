/*
 * Decides which identifier types may be searched and whether a free-text term should be treated as
 * an identifier search. The searchability table is the single source for both the per-type check
 * and a list of encoded type codes built from it, which query predicates compare against stored
 * type codes. The term check compares the length of the term's normalized form with the raw term's
 * length.
 */
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities.Predicates;

public static class IdentifierSearchPolicy
{
    private const int MinimumIdentifierTermLength = 4;
    /// <summary>
    /// Percentage of the raw term's length that the normalized term must keep to count as an
    /// identifier search.
    /// </summary>
    private const float MinimumIdentifierSimilarityPercent = 75;

    public static readonly IReadOnlyDictionary<IdentifierTypes, bool> Searchability = new Dictionary<IdentifierTypes, bool>
    {
        [IdentifierTypes.NumericUserId] = true,
        [IdentifierTypes.GrantId] = true,
        [IdentifierTypes.Cpf] = true,
        [IdentifierTypes.Cnpj] = true,
        [IdentifierTypes.Passport] = true,
        [IdentifierTypes.CertificateCommonName] = true,
        [IdentifierTypes.IBGEMunicipalityCode] = false,
        [IdentifierTypes.XspaceCPF] = true,
        [IdentifierTypes.Email] = true
    };

    /// <summary>
    /// Built once when the class is first used, from the entries set to true only, so changing the
    /// table above changes this list too.
    /// </summary>
    public static readonly IReadOnlyList<string> SearchableTypeCodes = new List<string>
        (Searchability.Where(s => s.Value).Select(s => EnumEncoding.GetCode(s.Key)));

    public static bool IsSearchable(IdentifierTypes type)
    {
        // Types missing from the table count as not searchable, the same as types set to false.
        return Searchability.TryGetValue(type, out var isSearchable) && isSearchable;
    }

    public static bool IsIdentifierSearchTerm(string term, string normalizedIdentifier)
    {
        if (string.IsNullOrEmpty(normalizedIdentifier) || string.IsNullOrEmpty(term))
            return false;

        // For example, a 14-character term whose normalized form has 11 characters gives 11 * 100
        // / 14 ≈ 78.6, which passes the 75 threshold.
        var similarityPercentage = normalizedIdentifier.Length * 100.0f / term.Length;
        // Terms containing '@' are left to email matching, and normalized forms shorter than 4
        // characters are rejected whatever their ratio.
        return !term.Contains('@')
            && normalizedIdentifier.Length >= MinimumIdentifierTermLength
            && similarityPercentage >= MinimumIdentifierSimilarityPercent;
    }
}
