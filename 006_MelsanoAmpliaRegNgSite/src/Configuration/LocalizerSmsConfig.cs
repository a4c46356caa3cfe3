/*
 * Holds SMS message texts, one string per notification kind.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration;

public class LocalizerSmsConfig
{
    public string SmsIssueKeyMessage { get; set; }

    public string SmsOnlineIssuanceMessage { get; set; }

    public string AgentIssueCertificateContent { get; set; }

    public string EarlyIssueKey2Message { get; set; }
}
