/*
 * A page of timestamp requests: start position, count, total available, and the list of requests.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.TimestampRequest
{
	public class TimestampRequestList
	{
		public int Start { get; set; }
		public int Count { get; set; }
		public int TotalCount { get; set; }
		public List<TimestampRequestModel> Requests { get; set; }
	}
}
