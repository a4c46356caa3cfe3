using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Settings;

namespace Melsano.TelreTo.Site.Services.Bio
{
    /// <summary>
    ///     Determines whether the MRZ-derived name corroborates the front-OCR name. The ICAO 9303
    ///     MRZ carries the surname and given names as independent units, and OCR can drop or merge
    ///     units, so the match is a tokenised, bounded alignment rather than a single concatenated
    ///     string comparison.
    /// </summary>
    public static class MrzNameCorroborationMatcher
    {
        /// <summary>
        /// Caps how many tokens on either side may be concatenated to match one unit on the other
        /// side, which also bounds the branching of the alignment search.
        /// </summary>
        private const int MaxMergeWidth = 3;

        /// <summary>
        /// Null MRZ data never matches. Null front fields reduce to a single space, which yields an
        /// empty pool, so any non-empty MRZ surname then fails.
        /// </summary>
        public static bool Matches(IdentificationDocumentMrzData? mrzData,
                                   IdentificationDocumentFields? frontFields,
                                   FaceTecIdScanSettings? settings)
        {
            if (mrzData is null)
            {
                return false;
            }

            // With missing settings the defaults apply, and the minimum prefix length is still
            // floored at 2 further down.
            settings ??= new FaceTecIdScanSettings();

            var frontTokens = BuildFrontNamePool(frontFields);

            // Normalise-first on both sides, then drop units that sanitize to empty
            var mrzLastNames = SanitizedTokens(mrzData.LastNames);
            var mrzFirstNames = SanitizedTokens(mrzData.FirstNames);

            var surnameConsumed = new HashSet<int>();
            // A surname is required: if every MRZ surname unit sanitizes to empty, the whole check
            // fails instead of passing on given names alone.
            if (mrzLastNames.Count == 0 ||
                !TrySurnameAlign(mrzLastNames, 0, frontTokens, 0, surnameConsumed))
            {
                return false;
            }

            // Given names are optional, so an MRZ with no usable forename passes on the surname
            // alone.
            if (mrzFirstNames.Count == 0)
            {
                return true;
            }

            // Given names are aligned only against front tokens the surname did not claim, so one
            // front token cannot count toward both names.
            var givenPool = frontTokens.Where((_, index) => !surnameConsumed.Contains(index)).ToList();
            return TryGivenNameAlign(mrzFirstNames, 0, givenPool, 0, settings,
                hasStrongMatch: false, orphanUsed: false);
        }

        private static List<string> BuildFrontNamePool(IdentificationDocumentFields? frontFields)
        {
            // FullName is preferred; otherwise the first and last names are joined, in that order,
            // to form the pool.
            var frontName = string.IsNullOrWhiteSpace(frontFields?.FullName)
                ? frontFields?.FirstName + " " + frontFields?.LastName
                : frontFields!.FullName;

            return frontName
                .SanitizeForComparison()
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .ToList();
        }

        /// <summary>
        /// Empty units are dropped after sanitizing so that filler-only units neither block the
        /// alignment nor count as matches.
        /// </summary>
        private static List<string> SanitizedTokens(IReadOnlyList<string> tokens) => 
            tokens.Select(t => t.SanitizeForComparison())
                  .Where(t => t.Length > 0)
                  .ToList();

        // Surname is positional, so a bounded forward alignment against the front-OCR token list
        // tolerates surname OCR noise and limited unit merges, while rejecting a genuinely different
        // name.
        private static bool TrySurnameAlign(List<string> mrzUnits,
                                            int mrzIndex,
                                            List<string> pool,
                                            int fromPoolIndex,
                                            HashSet<int> consumed)
        {
            // All MRZ units are placed, so the alignment succeeds. Extra front tokens are allowed
            // and are left for the given-name pass.
            if (mrzIndex == mrzUnits.Count)
            {
                return true;
            }

            // Matching is forward-only: each unit searches from just past the previous match, so
            // the surname order must be preserved, though front tokens may be skipped.
            for (var i = fromPoolIndex; i < pool.Count; i++)
            {
                if (consumed.Contains(i))
                {
                    continue;
                }

                if (AcceptsSurnameUnit(mrzUnits[mrzIndex], pool[i]))
                {
                    // Backtracking: the index is claimed before recursing and released on failure
                    // so a later candidate can try it. The set's final contents feed the
                    // given-name pool.
                    consumed.Add(i);
                    if (TrySurnameAlign(mrzUnits, mrzIndex + 1, pool, i + 1, consumed))
                    {
                        return true;
                    }

                    consumed.Remove(i);
                    continue;
                }

                // An MRZ surname unit spanning 2-3 front tokens: compare the concatenation of the
                // front tokens against the single MRZ unit.
                for (var width = 2; width <= MaxMergeWidth && i + width <= pool.Count; width++)
                {
                    // Example: front "DE" "LA" "CRUZ" at width 3 gives "DELACRUZ", which is
                    // compared with one MRZ unit.
                    var merged = string.Concat(pool.Skip(i).Take(width));
                    if (AcceptsSurnameUnit(mrzUnits[mrzIndex], merged))
                    {
                        for (var c = i; c < i + width; c++)
                        {
                            consumed.Add(c);
                        }

                        if (TrySurnameAlign(mrzUnits, mrzIndex + 1, pool, i + width, consumed))
                        {
                            return true;
                        }

                        for (var c = i; c < i + width; c++)
                        {
                            consumed.Remove(c);
                        }
                    }
                }

                // A front surname token spanning 2-3 MRZ units: MRZ OCR has split a multi-token
                // surname, so compare the concatenation against the single front unit.
                for (var width = 2; width <= MaxMergeWidth && mrzIndex + width <= mrzUnits.Count;
                     width++)
                {
                    // Example: MRZ units "DE" and "SILVA" give "DESILVA", which is compared with
                    // one front token.
                    var mergedMrz = string.Concat(mrzUnits.Skip(mrzIndex).Take(width));
                    if (AcceptsSurnameUnit(mergedMrz, pool[i]))
                    {
                        consumed.Add(i);
                        if (TrySurnameAlign(mrzUnits, mrzIndex + width, pool, i + 1, consumed))
                        {
                            return true;
                        }

                        consumed.Remove(i);
                    }
                }
            }

            return false;
        }

        private static bool TryGivenNameAlign(List<string> mrzUnits,
                                              int mrzIndex,
                                              List<string> pool,
                                              int fromPoolIndex,
                                              FaceTecIdScanSettings settings,
                                              bool hasStrongMatch,
                                              bool orphanUsed)
        {
            // Every unit is placed, but the alignment is accepted only if at least one match was
            // strong, so weak prefix matches alone never corroborate.
            if (mrzIndex == mrzUnits.Count)
            {
                return hasStrongMatch;
            }

            // A single-character MRZ unit (an initial) may be left unmatched once
            if (!orphanUsed && mrzUnits[mrzIndex].Length == 1 &&
                TryGivenNameAlign(mrzUnits, mrzIndex + 1, pool, fromPoolIndex, settings,
                    hasStrongMatch, orphanUsed: true))
            {
                return true;
            }

            for (var i = fromPoolIndex; i < pool.Count; i++)
            {
                var matchStrength = AcceptsGivenNameUnit(mrzUnits[mrzIndex], pool[i], settings);
                if (matchStrength != GivenNameMatchStrength.None)
                {
                    // Given names need no consumed set, because the forward-only index already
                    // stops reuse within this single pass.
                    if (TryGivenNameAlign(mrzUnits, mrzIndex + 1, pool, i + 1, settings,
                            hasStrongMatch || matchStrength == GivenNameMatchStrength.Strong, orphanUsed))
                    {
                        return true;
                    }

                    // After a direct match fails downstream, the merged widths are still tried at
                    // this index: "JOAO" prefixes "JOAOPEDRO", which only "JOAO"+"PEDRO" matches.
                }

                // An MRZ given-name unit spanning 2-3 front tokens
                for (var width = 2; width <= MaxMergeWidth && i + width <= pool.Count; width++)
                {
                    var merged = string.Concat(pool.Skip(i).Take(width));
                    var mergedStrength = AcceptsGivenNameUnit(mrzUnits[mrzIndex], merged, settings);
                    if (mergedStrength != GivenNameMatchStrength.None)
                    {
                        if (TryGivenNameAlign(mrzUnits, mrzIndex + 1, pool, i + width, settings,
                                hasStrongMatch ||
                                mergedStrength == GivenNameMatchStrength.Strong, orphanUsed))
                        {
                            return true;
                        }
                    }
                }

                // A front given-name token spanning 2-3 MRZ units
                for (var width = 2; width <= MaxMergeWidth && mrzIndex + width <= mrzUnits.Count;
                     width++)
                {
                    var mergedMrz = string.Concat(mrzUnits.Skip(mrzIndex).Take(width));
                    var mergedStrength = AcceptsGivenNameUnit(mergedMrz, pool[i], settings);
                    if (mergedStrength != GivenNameMatchStrength.None)
                    {
                        if (TryGivenNameAlign(mrzUnits, mrzIndex + width, pool, i + 1, settings,
                                hasStrongMatch ||
                                mergedStrength == GivenNameMatchStrength.Strong, orphanUsed))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private enum GivenNameMatchStrength
        {
            None,
            Weak,
            Strong
        }

        private static bool AcceptsSurnameUnit(string mrzUnit, string frontUnit) => 
            IcaoTransliterationForms(mrzUnit).Any(form => AcceptsSurnameUnitForm(form, frontUnit));

        private static bool AcceptsSurnameUnitForm(string mrzUnit, string frontUnit)
        {
            if (string.Equals(mrzUnit, frontUnit, StringComparison.Ordinal))
            {
                return true;
            }

            // The tolerance scales with the longer string. Example: "MARTINEZ" vs "MARTINES" has
            // length 8, so a budget of 1, and distance 1 is accepted.
            return mrzUnit.GetLevenshteinDistanceTo(frontUnit) <=
                   GetEditBudget(Math.Max(mrzUnit.Length, frontUnit.Length));
        }

        // Forms of an MRZ unit compared against the front unit: the unit verbatim and, when it
        // contains "NXX", the form with each "NXX" replaced by "N".
        private static IEnumerable<string> IcaoTransliterationForms(string mrzUnit)
        {
            yield return mrzUnit;

            // Applies only to units containing "NXX"; both forms are tried, and either one
            // matching is enough.
            var dnaFold = mrzUnit.Replace("NXX", "N");
            if (dnaFold != mrzUnit)
            {
                yield return dnaFold;
            }
        }

        private static GivenNameMatchStrength AcceptsGivenNameUnit(string mrzUnit,
                                                                   string frontUnit,
                                                                   FaceTecIdScanSettings settings)
        {
            var strength = GivenNameMatchStrength.None;
            foreach (var form in IcaoTransliterationForms(mrzUnit))
            {
                var formStrength = AcceptsGivenNameUnitForm(form, frontUnit, settings);
                // The strongest result across forms is kept, so the verbatim and folded forms
                // can't downgrade each other.
                if (formStrength > strength)
                {
                    strength = formStrength;
                }
            }

            return strength;
        }

        /// <summary>
        ///     A prefix match on an MRZ token shorter than the minimum prefix length is weak: too many
        ///     forenames share a short stem ("AT"/"ATANNA", "DE"/"DEMI") for it to prove the front name.
        /// </summary>
        private static GivenNameMatchStrength AcceptsGivenNameUnitForm(string mrzUnit,
                                                                       string frontUnit,
                                                                       FaceTecIdScanSettings settings)
        {
            if (string.Equals(mrzUnit, frontUnit, StringComparison.Ordinal))
            {
                return GivenNameMatchStrength.Strong;
            }

            // Handles an MRZ given name truncated to a prefix of the front name. Example: with a
            // minimum of 3, "ALE" vs "ALEXANDRA" is Strong and "AL" is Weak.
            if (frontUnit.StartsWith(mrzUnit, StringComparison.Ordinal))
            {
                var minimumStrongPrefixLength = Math.Max(2, settings.MrzGivenNameMinPrefixLength);
                return mrzUnit.Length >= minimumStrongPrefixLength
                    ? GivenNameMatchStrength.Strong
                    : GivenNameMatchStrength.Weak;
            }

            // The edit-distance fallback never yields Weak.
            return mrzUnit.GetLevenshteinDistanceTo(frontUnit) <=
                   GetEditBudget(Math.Max(mrzUnit.Length, frontUnit.Length))
                ? GivenNameMatchStrength.Strong
                : GivenNameMatchStrength.None;
        }

        /// <summary>
        /// Budget: 0 edits up to length 4, 1 edit for 5 to 8, and 2 edits beyond, so short names
        /// must match exactly.
        /// </summary>
        private static int GetEditBudget(int length) => length <= 4 ? 0 : length <= 8 ? 1 : 2;
    }
}
