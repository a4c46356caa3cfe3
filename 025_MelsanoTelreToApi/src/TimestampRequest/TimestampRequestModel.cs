/*
 * One timestamp request: its id, digest algorithm and value, its date, and whether it succeeded.
 */
using System;

namespace Melsano.TelreTo.Api.TimestampRequest
{
	public class TimestampRequestModel
	{
		public Guid Id { get; set; }
		public DigestAlgorithmAndValueModel Digest { get; set; }
		public DateTimeOffset Date { get; set; }
		public bool Success { get; set; }
	}
}
