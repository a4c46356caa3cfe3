namespace Melsano.AmpliaRegNg.Site.Configuration;

public class JobScheduleConfig
{
    public string CleanupUsedNonces { get; set; } = "*/11 * * * *";
    public string CertificateRenewalAlert { get; set; } = "0 10 * * *";
    public string CertificateRenewalAlertTimeZone { get; set; }
    public string SafSync { get; set; } = "*/13 * * * *";
    public string SafOccurrencesSync { get; set; } = "*/17 * * * *";
    public string SafOccurrencesProcess { get; set; } = "*/21 * * * *";
    public string PkiBrazilDailyReport { get; set; } = "5 3 * * *";
    public string ExpireStalledNorletraPSBioTcn { get; set; } = "0 * * * *";
}
