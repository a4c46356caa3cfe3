namespace Melsano.AmpliaRegNg.Site.Configuration;

public class PkiBrazilDailyReportConfig
{
    /// <summary>
    /// CA responsible for generating the report automatically. Must be a Certification Authority that supports automatic report generation.
    /// </summary>
    public Guid? AutoGenerationCertificationAuthorityId { get; set; }

    /// <summary>
    /// Number of certificate executions to be included on each report.
    /// </summary>
    public int BatchSize { get; set; } = 50;
}
