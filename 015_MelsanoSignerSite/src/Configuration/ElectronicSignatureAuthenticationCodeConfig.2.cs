/*
 * Holds the limits for electronic-signature authentication codes: how long a code stays valid,
 * send caps per channel, an attempt cap and a new-code threshold.
 */
namespace Melsano.Signer.Site.Configuration;

public class ElectronicSignatureAuthenticationCodeConfig
{
    public int CodeValidityMinutes { get; set; } = 10;
    public int MaxSms { get; set; } = 5;
    public int MaxEmails { get; set; } = 10;
    public int MaxWhatsapps { get; set; } = 10;
    public int MaxAttempts { get; set; } = 4;
    public int NewCodeExpirationTreshold { get; set; } = 5;
}
