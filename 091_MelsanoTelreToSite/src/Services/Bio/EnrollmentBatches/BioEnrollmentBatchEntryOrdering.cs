using System;
using System.Linq;
using System.Linq.Expressions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
/// Parses and applies the entry listing order.
/// </summary>
public static class BioEnrollmentBatchEntryOrdering {
	/// <summary>Parses the order-by name; absent or empty means Path.</summary>
	public static BioEnrollmentBatchEntryOrderBy Parse(string orderBy) {
		// Null and empty both mean the default Path order.
		if (string.IsNullOrEmpty(orderBy)) {
			return BioEnrollmentBatchEntryOrderBy.Path;
		}
		foreach (var value in Enum.GetValues<BioEnrollmentBatchEntryOrderBy>()) {
			// Matched case-insensitively against the enum member names; any other text, including
			// numeric strings, falls through to the error.
			if (string.Equals(value.ToString(), orderBy, StringComparison.OrdinalIgnoreCase)) {
				return value;
			}
		}
		throw new ApiException(ErrorCodesV2.InvalidParameters, $"'{orderBy}' is not a valid order for batch entries. Valid values: {string.Join(", ", Enum.GetNames<BioEnrollmentBatchEntryOrderBy>())}.");
	}

	/// <summary>
	/// Orders the entries, with identifier as a final tie break so pages stay stable.
	/// </summary>
	public static IQueryable<BioEnrollmentBatchEntry> OrderEntries(this IQueryable<BioEnrollmentBatchEntry> query, BioEnrollmentBatchEntryOrderBy orderBy, PaginationOrders order) {
		IOrderedQueryable<BioEnrollmentBatchEntry> ordered = orderBy switch {
			BioEnrollmentBatchEntryOrderBy.Path => query.OrderByDirection(e => e.Path, order),
			BioEnrollmentBatchEntryOrderBy.SubjectIdentifier => query.OrderByDirection(e => e.SubjectIdentifier, order),
			BioEnrollmentBatchEntryOrderBy.Status => query.OrderByDirection(e => e.Failure != null ? 2 // failed
				: e.DateProcessedUtc != default ? 1 // processed
				: 0 // pending
			, order),
			BioEnrollmentBatchEntryOrderBy.DateProcessed => query.OrderByDirection(e => e.DateProcessedUtc, order),
			_ => throw new ArgumentOutOfRangeException(nameof(orderBy), orderBy, null)
		};
		// The identifier tie break always ascends regardless of the requested direction, so
		// entries with equal keys keep the same relative order across pages.
		return ordered.ThenBy(e => e.Id);
	}
}
