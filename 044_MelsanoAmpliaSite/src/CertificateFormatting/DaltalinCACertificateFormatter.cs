/*
 * Formats CA certificates at chain level one for an entity identified by a CNS, and decodes them
 * back into order parameters. The subject name embeds the CNS in the organizational unit as "CNS:
 * value". DecodePKCertificate recovers that value with CnsRegex, so the two formats must stay
 * compatible. Validation, template comparison and filling from a certificate do nothing: orders
 * pass unchanged and template edits report no changes.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using NameModel = Melsano.Pki.Issuer.NameModel;

namespace Melsano.Amplia.Site.CertificateFormatting;

public class DaltalinCACertificateFormatter : BaseCertificateFormatter<DaltalinCACertificateParameters, DaltalinCATemplateParameters>
{
    private readonly ILogger<DaltalinCACertificateFormatter> logger;

    public DaltalinCACertificateFormatter(ILogger<DaltalinCACertificateFormatter> logger) => this.logger = logger;

    protected override List<EntityChange> CompareTemplates(
        DaltalinCATemplateParameters currentParameters,
        DaltalinCATemplateParameters newParameters)
    {
        return new List<EntityChange>();
    }

    protected override void FillFromCertificateAsync(DaltalinCACertificateParameters certParams, PKCertificate certificate)
    {
    }

    protected override void FormatPKCertificate(
        PKCertificateGenerator certGen,
        DaltalinCACertificateParameters certParams,
        DaltalinCATemplateParameters templateParams,
        KeyMedia? keyMedia)
    {
        // The certificate is marked as a final CA, with the library's CA key usage defaults and
        // both key identifier extensions.
        certGen.CertificateLevel = CertificateChainLevels.One;
        var namemodel = new NameModel
        {
            CommonName = certParams.Name,
            OrganizationalUnit = [
                $"CNS: {certParams.Cns}",
            ],
            Organization = "Colégio Notarial do Brasil",
            Country = "BR",
            Locality = certParams.Locality,
            StreetAddress = certParams.StreetAddress,
            StateName = certParams.StateName,
            PostalCode = certParams.PostalCode
        };

        certGen.SubjectName = NameGenerator.GenerateFromModel(namemodel, NameGeneratorTypePolicies.ListFoldPrint);
        certGen.IncludeSubjectKeyId = true;
        certGen.IncludeAuthorityKeyId = true;
        certGen.KeyUsage = CryptoUtil.CACertificateDefaults.KeyUsage;
        certGen.IsFinalCA = true;
    }

    protected override CertificateCommonParameters GetCommonParametersAsync(DaltalinCACertificateParameters certParams, DaltalinCATemplateParameters templateParams)
    {
        var data = new CertificateCommonParameters();
        // Example: Cns "123" and Name "Cartorio Central" give the alias "123: Cartorio Central";
        // both values are also keywords.
        data.Alias = $"{certParams.Cns}: {certParams.Name}";
        data.Keywords = [certParams.Cns, certParams.Name];
        return data;
    }

    protected override DaltalinCACertificateParameters ValidateOrder(DaltalinCACertificateParameters certParams, DaltalinCATemplateParameters templateParams)
    {
        return certParams;
    }

    protected override DaltalinCACertificateParameters DecodePKCertificate(PKCertificate certificate)
    {
        // The regex runs over the subject's OU text; a certificate without a matching CNS entry
        // cannot be decoded and throws.
        var cnsMatch = CnsRegex.Match(certificate.SubjectName.OrganizationUnit);
        if (!cnsMatch.Success)
            throw new System.Exception("Could not determine the CNS of the given certificate");

        var cVars = new DaltalinCACertificateParameters
        {
            Name = certificate.SubjectName.CommonName,
            Cns = cnsMatch.Groups[1].Value,
            StreetAddress = certificate.SubjectName.StreetAddress,
            Locality = certificate.SubjectName.Locality,
            StateName = certificate.SubjectName.StateName,
            PostalCode = certificate.SubjectName.PostalCode
        };

        return cVars;
    }

    /// <summary>
    /// Matches "CNS" at a word boundary, optional spaces, a colon or equals sign and optional
    /// spaces. It captures a run of word characters, hyphens, slashes and dots, ignoring case.
    /// Example: "CNS: 12.345-6" captures "12.345-6", and the capture stops at the first space.
    /// </summary>
    private static readonly Regex CnsRegex = new Regex(@"\bCNS\s*[:=]\s*((\w|[\-/.])+)", RegexOptions.IgnoreCase);
}
