/*
 * One page of items, with the index of its first item and the overall count.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Api
{
	public class PaginatedList<T>
	{
		public List<T> Entities { get; set; }
		public int FirstIndex { get; set; }
		public int TotalCount { get; set; }
	}
}
