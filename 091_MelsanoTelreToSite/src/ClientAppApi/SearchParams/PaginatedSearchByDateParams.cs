/*
 * Paging parameters extended with an optional date range and a cursor read as a date.
 */
using Melsano.Spa.Api;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.ClientAppApi.SearchParams;

public class PaginatedSearchByDateParams : PaginatedSearchParams
{
    public DateTimeOffset? StartDate { get; set; }

    public DateTimeOffset? EndDate { get; set; }

    /// <summary>
    /// NotMapped keeps this computed value out of Entity Framework mapping. It is read only and is
    /// derived from the inherited Cursor string.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? DateCursor
    {
        get
        {
            // Empty, null and the literal text "null" all give no cursor. Any other text goes to
            // DateTimeOffset.Parse, which throws on text that is not a date.
            if (!string.IsNullOrEmpty(Cursor) && Cursor != "null")
                return DateTimeOffset.Parse(Cursor);

            return null;
        }
    }
}
