/*
 * Holds nullable summary fields for one certificate. The formatters fill it from their own
 * parameters and keep only non-empty keywords.
 */
namespace Melsano.Amplia.Site.CertificateFormatting;

public class CertificateCommonParameters
{
    public string? Alias { get; set; }
    public string? CertificateType { get; set; }
    public string? SubjectIdentifier { get; set; }
    public string? SubjectDisplayName { get; set; }
    public string? EmailAddress { get; set; }
    public string? PhoneNumber { get; set; }
    public IEnumerable<string>? Keywords { get; set; }
};
