/*
 * Carries the single date for which a daily report is requested.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api.DailyReport
{
	public class PkiBrazilDailyReportCreateRequest
	{
		[DateOnly]
		public DateTime Date { get; set; }
	}
}
