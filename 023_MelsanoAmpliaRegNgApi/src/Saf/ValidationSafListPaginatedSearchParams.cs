/*
 * Paged SAF list filter by search type and optional feature ids.
 */
#nullable enable

using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Saf;

public class ValidationSafListPaginatedSearchParams : PaginatedSearchParams
{
	public SafSearchTypes Type { get; set; }
	public List<Guid>? Features { get; set; }
}
