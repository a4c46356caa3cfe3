/*
 * Paginated receipt filter by optional subscription, year, month, status and type; a given Month
 * must lie from 1 to 12, while null passes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.Signer.Api.Receipts
{
	public class ReceiptsSearchRequest : PaginatedSearchParams
	{
		public Guid? SubscriptionId { get; set; }
		public int? Year { get; set; }
		[Range(1, 12)]
		public int? Month { get; set; }
		public ReceiptStatus? Status { get; set; }
		public ReceiptTypes? Type { get; set; }
	}
}
