/*
 * Builds Entity Framework query filters for documents and for per-user document rows. WithFilter
 * runs the search filter first, then picks a status (explicit, or derived from isConcluded),
 * optionally switches to deleted documents only, and ends with WithStatus. HasPendingStatus uses
 * the same defaulting rule as WithFilter, so callers can tell whether the chosen filter is a
 * pending one without building the query. Both FilterTags overloads parse a comma-separated tag
 * string with buildTagsFromString and add one tag join per parsed tag. The status code arrays hold
 * the stored string codes of DocumentStatus values, so they can be compared against encoded
 * columns.
 */
using JetBrains.Annotations;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
namespace Melsano.Signer.Site.Entities
{
    public static partial class DocumentFilter
    {
        /// <summary>
        /// Caps how many parsed tags become joins, because each tag adds a join to the query; tags
        /// beyond the tenth are ignored without error.
        /// </summary>
        const int MaximumTagsPerFilter = 10;

        public static readonly string[] PendingStatusCodes = new string[] {
            EnumEncoding.GetCode(DocumentStatus.NotStarted),
            EnumEncoding.GetCode(DocumentStatus.Opened),
            EnumEncoding.GetCode(DocumentStatus.Paused)
        };

        private static readonly string[] PendingExcludingPausedStatusCodes = new string[] {
            EnumEncoding.GetCode(DocumentStatus.NotStarted),
            EnumEncoding.GetCode(DocumentStatus.Opened)
        };

        /// <summary>
        /// Built from PendingStatusCodes, so it must stay declared below that field: static
        /// initializers run in text order, and otherwise it would read a null array.
        /// </summary>
        private static readonly string[] PendingOrRefusedStatusCodes = PendingStatusCodes.Append(
            EnumEncoding.GetCode(DocumentStatus.Refused)
        ).ToArray();

        /// <summary>
        /// Unlike PendingStatusCodes, this set leaves out Opened.
        /// </summary>
        public static readonly string[] ParticipantPendingStatusCodes = new string[] {
            EnumEncoding.GetCode(DocumentStatus.NotStarted),
            EnumEncoding.GetCode(DocumentStatus.Paused)
        };

        public static IQueryable<Document> WithFilter(this IQueryable<Document> q, AppDbContext dbContext, bool isConcluded, DocumentFilterStatus? status, AdvancedSearchParameters advancedParameters, IdentifierScopeConfig identifierScopeConfig, bool searchSocialName = false)
        {
            // The search filter is applied before the status and deleted-document steps, so those
            // steps narrow its result.
            q = q.WithSearchFilter(dbContext, advancedParameters, identifierScopeConfig, searchSocialName);

            // A null status falls back to Concluded or Pending depending on isConcluded.
            if (status == null)
                status = isConcluded ? DocumentFilterStatus.Concluded : DocumentFilterStatus.Pending;

            // IgnoreQueryFilters removes every global query filter from the whole query, including
            // any that would hide deleted rows, and the Where then keeps deleted documents only.
            if (advancedParameters.IsDeleted)
                q = q.IgnoreQueryFilters().Where(d => d.IsDeleted == true);

            return q.WithStatus(status.Value);
        }

        public static bool HasPendingStatus(bool isConcluded, DocumentFilterStatus? status)
        {
            // An explicit status wins over isConcluded; PendingOrRefused, Attention and Pending
            // count as pending. With a null status, isConcluded false gives true, matching
            // WithFilter's Pending default.
            if (status != null)
                return status == DocumentFilterStatus.PendingOrRefused || status == DocumentFilterStatus.Attention || status == DocumentFilterStatus.Pending;

            return !isConcluded;
        }

        /// <summary>
        /// Parses "label|value" or bare "value" entries separated by commas. Example: "a|x,y" gives
        /// a tag with label "a" and value "%x%", plus an unlabeled tag with value "%y%". An entry
        /// with more than one bar, such as "a|b|c", falls to the bare branch and searches "%a%";
        /// null or empty input gives an empty list.
        /// </summary>
        private static List<DocumentTagQueryData> buildTagsFromString(string tags)
        {
            var tagsObj = new List<DocumentTagQueryData>();
            if (!string.IsNullOrEmpty(tags))
            {
                var labelValuePairs = tags.Split(",", StringSplitOptions.RemoveEmptyEntries);
                foreach (var pair in labelValuePairs)
                {
                    var splittedPair = pair.Split("|");
                    var tag = new DocumentTagQueryData();

                    if (splittedPair.Length == 2)
                    {
                        tag.FilterByLabel = true;
                        // An empty label, as in "|x", still filters by label but with a null
                        // Label, so only tags without a label match.
                        tag.Label = !string.IsNullOrEmpty(splittedPair[0]) ? splittedPair[0] : null;
                        tag.Value = splittedPair[1];
                    }
                    else
                        tag.Value = splittedPair[0];

                    // The percent signs make the LIKE comparison a contains match anywhere in the
                    // tag value.
                    tag.Value = "%" + tag.Value + "%";
                    tagsObj.Add(tag);
                }
            }
            return tagsObj;
        }

        public static IQueryable<Document> FilterTags(this IQueryable<Document> q, AppDbContext dbContext, [NotNull] string tagsString)
        {
            var tags = buildTagsFromString(tagsString);

            if (!tags.Any()) return q;

            // Every tag adds its own inner join, so a document must have a matching tag row for
            // each tag; the tags combine with AND.
            foreach (var tag in tags.Take(MaximumTagsPerFilter))
            {
                if (tag.FilterByLabel)
                    q = q.Join(dbContext.DocumentTags, d => d.Id, dt => dt.DocumentId, (d, dt) => new { d, dt }).Where(p => p.dt.Label == tag.Label && EF.Functions.Like(p.dt.Value, tag.Value)).Select(p => p.d);
                else
                    q = q.Join(dbContext.DocumentTags, d => d.Id, dt => dt.DocumentId, (d, dt) => new { d, dt }).Where(p => EF.Functions.Like(p.dt.Value, tag.Value)).Select(p => p.d);
            }

            return q;
        }

        /// <summary>
        /// Same parsing, cap and join logic as the Document overload, but the join goes through
        /// DocumentUser.DocumentId instead of the document's Id.
        /// </summary>
        public static IQueryable<DocumentUser> FilterTags(this IQueryable<DocumentUser> q, AppDbContext dbContext, [NotNull] string tagsString)
        {
            var tags = buildTagsFromString(tagsString);

            if (!tags.Any()) return q;

            foreach (var tag in tags.Take(MaximumTagsPerFilter))
            {
                if (tag.FilterByLabel)
                    q = q.Join(dbContext.DocumentTags, d => d.DocumentId, dt => dt.DocumentId, (d, dt) => new { d, dt }).Where(p => p.dt.Label == tag.Label && EF.Functions.Like(p.dt.Value, tag.Value)).Select(p => p.d);
                else
                    q = q.Join(dbContext.DocumentTags, d => d.DocumentId, dt => dt.DocumentId, (d, dt) => new { d, dt }).Where(p => EF.Functions.Like(p.dt.Value, tag.Value)).Select(p => p.d);
            }

            return q;
        }
    }
}
