/*
 * Paging and sorting options; a null page index or size leaves that option unspecified.
 */
namespace Melsano.TelreTo.Api
{
	public class PaginatedRequest
	{
		public int? PageIndex { get; set; }
		public int? PageSize { get; set; }
		public SortDirection SortDirection { get; set; }
		public string SortField { get; set; }
	}
}
