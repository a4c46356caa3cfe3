/*
 * Common options for a timestamp entry, giving it a name, a display label and extra aliases.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration
{
	public class TimestampCommonOptions
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Starts as an empty list, so code reading it needs no null check unless something sets it
		/// to null.
		/// </summary>
		public List<string> Aliases { get; set; } = new List<string>();
	}
}
