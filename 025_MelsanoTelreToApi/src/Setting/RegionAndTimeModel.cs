/*
 * Region settings as a date format plus time zone and culture summaries.
 */
using Melsano.TelreTo.Api.System;

namespace Melsano.TelreTo.Api.Setting
{
	public class RegionAndTimeModel
	{
		public DateFormats DateFormat { get; set; }
		public TimeZoneSummary TimeZone { get; set; }
		public CultureSummary Culture { get; set; }
	}
}
