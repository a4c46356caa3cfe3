/*
 * Describes one daily report: its date, optional generation time, pending flag, download URL and
 * certification authority id.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.DailyReport
{
	public class PkiBrazilDailyReportModel
	{
		public Guid Id { get; set; }
		public DateTime Date { get; set; }
		public DateTimeOffset? DateGenerated { get; set; }
		public bool Pending { get; set; }
		public string DownloadUrl { get; set; }
		public Guid CertificationAuthorityId { get; set; }
	}
}
