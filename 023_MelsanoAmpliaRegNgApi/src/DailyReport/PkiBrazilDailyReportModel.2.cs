/*
 * Describes one daily report of a certification authority: its date, an optional generation time,
 * a pending flag and a download link.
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
