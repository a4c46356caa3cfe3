/*
 * Composes Entity Framework query filters for document listings without running them. WithFilter
 * narrows DocumentUser rows by one advanced-search criterion and then by a status handed to
 * withStatusFilter in the other part of this partial class. Both FilterTags overloads share
 * buildTagsFromString, which turns a comma-separated tag string into label/value terms whose
 * values are LIKE patterns.
 */
using System.Linq.Expressions;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Business.Util;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Entities;

public static partial class DocumentFilter
{
    /// <summary>
    /// Caps how many tag terms become joins; a string with 12 terms applies only the first 10 and
    /// ignores the rest without error.
    /// </summary>
    private const int MaximumTagsPerFilter = 10;
    public static IQueryable<DocumentUser> WithFilter(
        this IQueryable<DocumentUser> q,
        AppDbContext dbContext,
        bool? isConcluded,
        DocumentFilterStatus? status,
        AdvancedSearchParameters? advancedParameters = null)
    {
        if (advancedParameters != null)
        {
            // A Tags search runs even with an empty Q because its terms come from Tags; every
            // other query type is skipped when Q is null or empty.
            if (!string.IsNullOrEmpty(advancedParameters.Q) || advancedParameters.QueryType == DocumentQueryTypes.Tags)
            {
                switch (advancedParameters.QueryType)
                {
                    case DocumentQueryTypes.Key:
                        var docKey = CodeGenerator.Parse(advancedParameters.Q);
                        q = q.Where(du => du.Document.Key == docKey);
                        break;

                    case DocumentQueryTypes.Id:
                        Guid.TryParse(advancedParameters.Q, out var queryGuid);
                        q = q.Where(du => du.DocumentId == queryGuid);
                        break;

                    case DocumentQueryTypes.SignerName:
                        q = q.Where(du => du.Document.CreatedBy.Name.Contains(advancedParameters.Q!));
                        break;
                    case DocumentQueryTypes.Tags:
                        q = q.FilterTags(dbContext, advancedParameters.Tags);
                        break;
                    default:
                        q = q.Where(du => du.Document.Name.Contains(advancedParameters.Q!));
                        break;
                }
            }
        }
        if (isConcluded == null && status == null)
            return q;
        // An explicit status wins; otherwise isConcluded picks Concluded when true and Pending
        // when false.
        if (status is null)
            status = isConcluded.GetValueOrDefault() ? DocumentFilterStatus.Concluded : DocumentFilterStatus.Pending;

        return q.withStatusFilter(status.Value);
    }


    /// <summary>
    /// Treats an explicit Pending or Refused status as pending and any other explicit status as
    /// not; without a status it returns !isConcluded, so (false, null) gives true.
    /// </summary>
    public static bool HasPendingStatus(bool isConcluded, DocumentFilterStatus? status)
    {
        return status != null ? status.Value == DocumentFilterStatus.Pending || status.Value == DocumentFilterStatus.Refused : !isConcluded;
    }

    /// <summary>
    /// Splits on commas, then on '|': 'client|acme,urgent' yields label client with pattern %acme%
    /// and an unlabelled %urgent%, and '|acme' gives a null label. Null or empty input yields an
    /// empty list.
    /// </summary>
    private static List<DocumentTagQueryData> buildTagsFromString(string? tags)
    {
        var tagsFilterData = new List<DocumentTagQueryData>();

        if (!string.IsNullOrEmpty(tags))
        {
            var tagsSplit = tags.Split(",", StringSplitOptions.RemoveEmptyEntries);
            foreach (var tag in tagsSplit)
            {
                var tagDataSplit = tag.Split("|", StringSplitOptions.None);
                var filter = new DocumentTagQueryData();
                // Only exactly two parts mean a labelled term; 'a|b|c' splits into three parts and
                // falls to the else branch with Value 'a'.
                if (tagDataSplit.Length == 2)
                {
                    filter.FilterByLabel = true;
                    filter.Label = !string.IsNullOrEmpty(tagDataSplit[0]) ? tagDataSplit[0] : null;
                    filter.Value = tagDataSplit[1];
                }
                else
                {
                    filter.Value = tagDataSplit[0];
                }

                filter.Value = $"%{filter.Value}%";

                tagsFilterData.Add(filter);

            }
        }

        return tagsFilterData;
    }

    /// <summary>
    /// Each term adds its own inner join to DocumentTags plus a Where, so a document remains only
    /// if, for every term, one of its tags matches that term.
    /// </summary>
    public static IQueryable<Document> FilterTags(this IQueryable<Document> q, AppDbContext dbContext, string? tagsString)
    {
        var tags = buildTagsFromString(tagsString);
        if (!tags.Any())
        {
            return q;
        }

        var tagsToFilter = tags.Take(MaximumTagsPerFilter);

        foreach (var tag in tagsToFilter)
        {
            // A labelled term needs the exact label and the value pattern on the same tag row; an
            // unlabelled term only needs the value pattern.
            if (tag.FilterByLabel)
            {
                q = q
                .Join(
                    dbContext.DocumentTags,
                    d => new { key = d.Id },
                    dt => new { key = dt.DocumentId },
                    (d, dt) => new { d, dt }
                )
                .Where(x =>
                    x.dt.Label == tag.Label &&
                     EF.Functions.Like(x.dt.Value!, tag.Value!)
                )
                .Select(x => x.d);
            }
            else
            {
                q = q
                .Join(
                    dbContext.DocumentTags,
                    d => new { key = d.Id },
                    dt => new { key = dt.DocumentId },
                    (d, dt) => new { d, dt }
                )
                .Where(x =>
                    EF.Functions.Like(x.dt.Value!, tag.Value!)
                )
                .Select(x => x.d);
            }
        };

        return q;
    }

    /// <summary>
    /// Same per-term joins as the Document overload, keyed on DocumentUser.DocumentId so the result
    /// keeps the per-user rows.
    /// </summary>
    public static IQueryable<DocumentUser> FilterTags(this IQueryable<DocumentUser> q, AppDbContext dbContext, string? tagsString)
    {
        var tags = buildTagsFromString(tagsString);
        if (!tags.Any())
        {
            return q;
        }

        var tagsToFilter = tags.Take(MaximumTagsPerFilter);

        foreach (var tag in tagsToFilter)
        {
            if (tag.FilterByLabel)
            {
                q = q
                .Join(
                    dbContext.DocumentTags,
                    d => new { key = d.DocumentId },
                    dt => new { key = dt.DocumentId },
                    (d, dt) => new { d, dt }
                )
                .Where(x =>
                    x.dt.Label == tag.Label &&
                     EF.Functions.Like(x.dt.Value!, tag.Value!)
                )
                .Select(x => x.d);
            }
            else
            {
                q = q
                .Join(
                    dbContext.DocumentTags,
                    d => new { key = d.DocumentId },
                    dt => new { key = dt.DocumentId },
                    (d, dt) => new { d, dt }
                )
                .Where(x =>
                    EF.Functions.Like(x.dt.Value!, tag.Value!)
                )
                .Select(x => x.d);
            }
        };

        return q;
    }
}
