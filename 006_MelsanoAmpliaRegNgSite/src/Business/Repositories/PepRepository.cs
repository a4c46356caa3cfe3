using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using RT.Comb;
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Pep;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class PepRepository
{
    AppDbContext dbContext;
    ICombProvider combProvider;
    ModelConverter mc;

    const int BatchSize = 1000;

    // Names with fewer words than this are only matched when identical.
    // Words up to this length allow one edit, longer words two.
    const int MinWordsToCompareByWord = 2;
    const int MaxShortNameWordLength = 6;

    // Surname pairs needed to confirm a match when the shorter name still
    // has unmatched surnames.
    const int MinSharedSurnamesForPartialMatch = 2;

    // Connective particles between given name and surnames: present in some
    // registry entries and not in others. They are dropped from both names,
    // so "<given> DOS SANTOS" matches "<given> SANTOS".
    static readonly HashSet<string> nameParticles = new() { "DE", "DA", "DO", "DAS", "DOS", "E" };

    /// <summary>
    /// Both straight and typographic apostrophes and accent marks are removed.
    /// </summary>
    static readonly Regex apostropheRegex = new Regex(@"['’`´]", RegexOptions.Compiled);
    static readonly Regex nonLetterRegex = new Regex("[^A-Z]", RegexOptions.Compiled);


    public PepRepository(AppDbContext dbContext, ICombProvider combProvider, ModelConverter mc)
    {
        this.dbContext = dbContext;
        this.combProvider = combProvider;
        this.mc = mc;
    }


    /// <summary>
    /// Replaces the whole PEP list with the given rows (within the caller's transaction; the caller
    /// saves).
    /// </summary>
    public async Task ReplaceAllAsync(IEnumerable<(string cpf, string name)> peps, CancellationToken ct)
    {
        await dbContext.Peps.ExecuteDeleteAsync(ct);
        dbContext.Peps.AddRange(peps.Select(p => new Pep { Id = combProvider.Create(), Cpf = p.cpf, Name = p.name }));
    }

    /// <summary>
    /// Does the supplied name match one of the names stored for this CPF?
    /// CPFs are masked and may collide, so all names under the masked CPF are
    /// fetched and compared name to name.
    /// </summary>
    public async Task<bool> ExistsAsync(string cpf, string name)
    {
        // A blank name never matches, and the database is not queried.
        if (string.IsNullOrWhiteSpace(name))
            return false;

        var peps = await ListNamesByCpfAsync(cpf);

        foreach (var pepName in peps)
            if (IsSameName(pepName, name))
                return true;

        return false;
    }


    /// <summary>
    /// Is <paramref name="name"/> the same name recorded in the PEP registry
    /// as <paramref name="pepName"/>? Person names are compared by words.
    /// </summary>
    public static bool IsSameName(string pepName, string name)
    {
        // Example: "JOAO S" against "JOAO DA SILVA SOUZA" gives [JOAO, S] and [JOAO, SILVA,
        // SOUZA]. Only the last pass pairs S with SILVA, leaving no unmatched surname, so the
        // names match.
        var pepWords = getNameWords(pepName);
        var nameWords = getNameWords(name);

        // With too few words on either side, only identical names match.
        if (pepWords.Count < MinWordsToCompareByWord || nameWords.Count < MinWordsToCompareByWord)
            return pepWords.Count > 0 && pepWords.SequenceEqual(nameWords);

        // The first word is the given name. It must be the same word and not
        // its male or female counterpart.
        if (!isSameNameWord(pepWords[0], nameWords[0]) || isGenderVariant(pepWords[0], nameWords[0]))
            return false;

        // Either side may be the longer name, so the surnames of the shorter
        // one are looked up among those of the longer one.
        var (smaller, larger) = pepWords.Count > nameWords.Count
            ? (nameWords, pepWords)
            : (pepWords, nameWords);

        // These are copies. matchSurnames removes matched entries from them, and what is left of
        // smallerSurnames decides the result. Initials matched in the last pass still empty it.
        var smallerSurnames = smaller.Skip(1).ToList();
        var largerSurnames = larger.Skip(1).ToList();

        // Surnames are matched one to one: exact pairs first, then close
        // pairs. Initials are not counted here.
        var matchedPairs = matchSurnames(smallerSurnames, largerSurnames, (a, b) => !isInitial(a) && a == b)
            + matchSurnames(smallerSurnames, largerSurnames, (a, b) => !isInitial(a) && !isInitial(b) && isSameNameWord(a, b));

        // The remaining surnames, initials included, may still match but do
        // not add to the count.
        matchSurnames(smallerSurnames, largerSurnames, isSameNameWord);

        // Confirmed when every surname of the shorter name was matched, or
        // when enough surname pairs were matched above.
        return smallerSurnames.Count == 0 || matchedPairs >= MinSharedSurnamesForPartialMatch;
    }


    /// <summary>
    /// Matches the two surname lists one to one and removes the matched pairs
    /// from both. Returns the number of matched pairs.
    /// </summary>
    static int matchSurnames(List<string> surnames, List<string> candidates, Func<string, string, bool> isMatch)
    {
        var matched = 0;

        for (var i = 0; i < surnames.Count; i++)
        {
            // Each pass removes matched words from both lists, so a later pass only sees what
            // earlier passes left, and a candidate is never paired twice.
            var j = candidates.FindIndex(c => isMatch(surnames[i], c));
            if (j < 0)
                continue;

            surnames.RemoveAt(i);
            candidates.RemoveAt(j);
            matched++;
            // Removal shifts the next surname into index i, so step back to test it instead of
            // skipping it.
            i--;
        }

        return matched;
    }


    static List<string> getNameWords(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return new List<string>();

        // Apostrophes are dropped before splitting so words like O'BRIEN
        // stay one word.
        var withoutDottedInitials = apostropheRegex.Replace(name.DbNormalizeName(), "");

        // Every character outside A-Z splits words. Hyphens and other punctuation separate
        // surnames, and digits are dropped.
        return nonLetterRegex.Replace(withoutDottedInitials, " ")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(w => !nameParticles.Contains(w))
            // JR becomes JUNIOR.
            .Select(w => w == "JR" ? "JUNIOR" : w)
            .ToList();
    }

    /// <summary>
    /// Single letters are initials, not gender forms, hence the length check.
    /// </summary>
    static bool isGenderVariant(string a, string b)
    {
        // JONA/JONO, ANA/ANO: words that differ only in a final A/O are the
        // male and female forms of a name, not a typo.
        return a.Length == b.Length
            && a.Length > 1
            && a[..^1] == b[..^1]
            && ((a[^1] == 'A' && b[^1] == 'O') || (a[^1] == 'O' && b[^1] == 'A'));
    }

    static bool isSameNameWord(string a, string b)
    {
        // Words from getNameWords are never empty, since splitting drops empty entries, so the
        // first-letter check below always has a letter to read.
        if (a == b)
            return true;

        // An initial matches any word with the same first letter.
        if (isInitial(a) || isInitial(b))
            return a[0] == b[0];

        // Short words allow one edit, longer words two.
        var tolerance = Math.Max(a.Length, b.Length) <= MaxShortNameWordLength ? 1 : 2;

        // Optimal string alignment counts a swap of adjacent letters as a
        // single edit.
        return Util.GetOptimalStringAlignmentDistance(a, b) <= tolerance;
    }


    static bool isInitial(string word)
    {
        return word.Length == 1;
    }

    public async Task<List<string>> ListNamesByCpfAsync(string cpf)
    {
        if (!tryGetMaskedCpf(cpf, out var maskedCpf))
            return new List<string>();

        // Stored CPFs may be masked or full, so both forms are matched.
        return await dbContext.Peps
            .Where(p => p.Cpf == maskedCpf || p.Cpf == cpf)
            .Select(p => p.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Example: "12345678901" becomes "***456789**". Any length other than 11 yields no masked
    /// form, so the lookup returns no names.
    /// </summary>
    static bool tryGetMaskedCpf(string cpf, out string maskedCpf)
    {
        if (string.IsNullOrEmpty(cpf) || cpf.Length != 11)
        {
            maskedCpf = null;
            return false;
        }

        // Masked pattern: ***<six middle digits>**.
        maskedCpf = $"***{cpf.Substring(3, 6)}**";
        return true;
    }
    
    public async Task<PaginatedSearchResponse<PepImportSummary>> ListImportsPaginatedAsync(PaginatedSearchParams searchParams)
    {
        var query = dbContext.PepImports
            .Include(pi => pi.Agent)
            .OrderBy(pi => pi.DateUtc, searchParams.Order);

        return await PaginatedSearchUtils.GetAsync(query, searchParams, mc.ToSummary);
    }

    // True when another import completed after this one.
    public async Task<bool> HasCompletedImportAfterAsync(PepImport pepImport, CancellationToken ct)
    {
        var completedCode = EnumEncoding.GetCode(PepImportStatus.Completed);
        // Only strictly later dates count. An import with the same DateUtc does not, and the
        // import itself is excluded by Id.
        return await dbContext.PepImports
            .AnyAsync(pi => pi.Id != pepImport.Id
                && pi.StatusCode == completedCode
                && pi.DateUtc > pepImport.DateUtc, ct);
    }

    // Throws ApiException(NotFound) when the import doesn't exist.
    public async Task<PepImport> SelectRequiredImportByIdAsync(Guid importId)
    {
        var pi = await dbContext.PepImports.FirstOrDefaultAsync(pi => pi.Id == importId);
        if (pi == null)
            throw new ApiException(ErrorCodes.NotFound, $"PEP import {importId} not found");
        return pi;
    }
}
