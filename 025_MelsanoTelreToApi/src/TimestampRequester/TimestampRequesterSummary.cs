/*
 * Identifies a requester by id and name, with separate availability and enabled flags.
 */
using System;

namespace Melsano.TelreTo.Api.TimestampRequester
{
	public class TimestampRequesterSummary
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public bool IsAvailable { get; set; }
		public bool IsEnabled { get; set; }
	}
}
