/*
 * Concrete PKI Brazil formatter whose constructor only passes the logger and phone-number handler
 * to PkiBrazilBaseCertificateFormatter, adding nothing but its default template.
 */
namespace Melsano.Amplia.Site.CertificateFormatting;

using Api;
using Api.CertificateFormatting;
using Microsoft.Extensions.Logging;
using Services;

public class PkiBrazilCertificateFormatter : PkiBrazilBaseCertificateFormatter<PkiBrazilCertificateParameters, PkiBrazilTemplateParameters>
{
    public PkiBrazilCertificateFormatter(ILogger<PkiBrazilCertificateFormatter> logger, IPhoneNumberHandler phoneNumberHandler) : base (logger, phoneNumberHandler)
    {
    }
    /// <summary>
    /// New templates fix the country to "BR" with no custom country, allow custom organization and
    /// organizational units, and start from an empty unit list.
    /// </summary>
    protected override PkiBrazilTemplateParameters GetDefaultTemplate()
    {
        return new PkiBrazilTemplateParameters
        {
            Country = "BR",
            AllowCustomCountry = false,
            AllowCustomOrganization = true,
            AllowCustomOrganizationalUnits = true,
            OrganizationalUnits = new List<string>(),
        };
    }
}
