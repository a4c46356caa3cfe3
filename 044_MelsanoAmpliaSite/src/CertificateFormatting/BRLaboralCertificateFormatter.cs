using NameModel = Melsano.Pki.Issuer.NameModel;
namespace Melsano.Amplia.Site.CertificateFormatting;

using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;


public class BRLaboralCertificateFormatter : PkiBrazilBaseCertificateFormatter<BRLaboralCertificateParameters, BRLaboralTemplateParameters> {

    private const string ESocialPrefix = "E-SOCIAL:";
    private const string ObsPrefix = "OBS:";

    private const string NomeMaePrefix = "MAE:";

    public BRLaboralCertificateFormatter(ILogger<BRLaboralCertificateFormatter> logger, IPhoneNumberHandler phoneNumberHandler)
        : base(logger, phoneNumberHandler) {}

    /// <summary>
    /// Defaults fix the country to BR and turn on normalization for both the common name and
    /// NomeMae.
    /// </summary>
    protected override BRLaboralTemplateParameters GetDefaultTemplate() {
        return new BRLaboralTemplateParameters() {
            Country = "BR",
            AllowCustomCountry = false,
            Organization = null,
            AllowCustomOrganization = true,
            OrganizationalUnits = new List<string>(),
            AllowCustomOrganizationalUnits = false,
            AppendIdentifierToCommonName = true,
            NormalizeCommonName = true,
            NormalizeNomeMae = true
        };
    }

    protected override NameModel GenerateSubjectNameModel(BRLaboralCertificateParameters certParams, BRLaboralTemplateParameters templateParams) {
        var nameModel = base.GenerateSubjectNameModel(certParams, templateParams);


        // The fields are added after the base units in this order, and null or empty values are
        // skipped.
        addCustomFieldIfNotEmpty(nameModel, ESocialPrefix, certParams.ESocial);
        // ?? binds tighter than ?:, so the per-certificate NormalizeNomeMae wins and the template
        // flag applies only when it is null. Without normalization the value is only trimmed, and
        // null stays null.
        var nomeMae = certParams.NormalizeNomeMae ?? templateParams.NormalizeNomeMae ? NormalizeName(certParams.NomeMae, true) : certParams.NomeMae?.Trim();
        addCustomFieldIfNotEmpty(nameModel, NomeMaePrefix, nomeMae);
        addCustomFieldIfNotEmpty(nameModel, ObsPrefix, certParams.Obs);
        return nameModel;
    }

    protected override BRLaboralCertificateParameters DecodePKCertificate(PKCertificate certificate)
    {
        var certParams = base.DecodePKCertificate(certificate);

        certParams.ESocial = getCustomField(certificate.SubjectName, ESocialPrefix);
        certParams.NomeMae = getCustomField(certificate.SubjectName, NomeMaePrefix);
        certParams.Obs = getCustomField(certificate.SubjectName, ObsPrefix);

        return certParams;
    }

    protected override List<EntityChange> CompareTemplates(BRLaboralTemplateParameters currentParameters, BRLaboralTemplateParameters newParameters) {
        var entityChanges = base.CompareTemplates(currentParameters, newParameters);

        // Records the flag change alongside the changes found by the base comparison.
        if (newParameters.NormalizeNomeMae != currentParameters.NormalizeNomeMae) {
            entityChanges.Add(new EntityChange(nameof(BRLaboralTemplateParameters.NormalizeNomeMae), currentParameters.NormalizeNomeMae, newParameters.NormalizeNomeMae));
        }

        return entityChanges;
    }

    private static string getCustomField(Name name, string prefix) {
        // Takes the first organizational unit value that starts with the prefix, ignoring case,
        // and drops the prefix. Trim removes the space added on encoding, so "E-SOCIAL: 123" gives
        // "123". Returns null when no value matches.
        return name.GetValues("2.5.4.11").FirstOrDefault(v => v.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))?.Substring(prefix.Length).Trim();
    }

    private static void addCustomFieldIfNotEmpty(NameModel nameModel, string prefix, string value) {

        if (!string.IsNullOrEmpty(value)) {

            // Creates the unit list when the base left none.
            nameModel.OrganizationalUnit ??= new List<string>();
            nameModel.OrganizationalUnit.Add(prefix + " " + value);
        }
    }
}
