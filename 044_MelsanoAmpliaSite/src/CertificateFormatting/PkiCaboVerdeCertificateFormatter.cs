/*
 * Builds, checks and reads back certificates for a Cabo Verde PKI profile. The certificate type
 * and the electronic-invoice flag are taken from the certificate parameters first and then from
 * the template, and getType resolves both for each path that needs them. FormatPKCertificate turns
 * the type into subject OIDs, key usages and qualified statements. DecodePKCertificate reverses
 * this by matching organizational-unit values against the standard type denominators, and falls
 * back to the qualified statements. ValidateOrder enforces required fields declared by attributes,
 * and GetCommonParametersAsync reuses the same helpers so the display name and identifier match
 * the subject name.
 */
using Melsano.Spa.Engine;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Melsano.Amplia.Site.CertificateFormatting;

public class PkiCaboVerdeCertificateFormatter : BaseCertificateFormatter<PkiCaboVerdeCertificateParameters, PkiCaboVerdeTemplateParameters>
{
    /// <summary>
    /// Subject OID that holds the NIF, used only for Singular certificates, both when formatting
    /// and when decoding.
    /// </summary>
    private const string AssinaturaDigitalNifFieldOid = "1.3.6.1.4.1.18838.1.1";

    /// <summary>
    /// X.520 uniqueIdentifier attribute, which carries the personal identification of Singular
    /// certificates.
    /// </summary>
    private const string UniqueIdentifierOid = "2.5.4.45";

    /// <summary>
    /// Replaces the identification country code, and is put before the NIF, when the
    /// electronic-invoice flag is set; decoding strips it from the NIF again.
    /// </summary>
    private const string FaturaEletronicaCountryPrefix = "CV-";

    private readonly ILogger<PkiCaboVerdeCertificateFormatter> logger;

    public PkiCaboVerdeCertificateFormatter(ILogger<PkiCaboVerdeCertificateFormatter> logger)
        => this.logger = logger;

    /// <summary>
    /// Only Type is set; IsFaturaEletronica and CustomTypeDenominator keep their default values.
    /// </summary>
    protected override PkiCaboVerdeTemplateParameters GetDefaultTemplate()
        => new()
        {
            Type = PkiCaboVerdeCertificateTypes.Singular,
        };

    protected override PkiCaboVerdeCertificateParameters ValidateOrder(PkiCaboVerdeCertificateParameters certParams, PkiCaboVerdeTemplateParameters templateParams)
    {
        // Throws when neither the certificate nor the template gives a type.
        var type = getType(certParams, templateParams, out _);
        // Selo is checked against the fields marked for SeloPublico, while the error message still
        // names the original type.
        var effectiveType = type == PkiCaboVerdeCertificateTypes.Selo ? PkiCaboVerdeCertificateTypes.SeloPublico : type;

        // Each public property can carry RequiredForPkiCaboVerdeTypesAttribute; the types from all
        // such attributes are merged, and the property is required if the effective type is among
        // them.
        foreach (var prop in typeof(PkiCaboVerdeCertificateParameters).GetProperties())
        {
            var requiredForTypes = prop.GetCustomAttributes(typeof(RequiredForPkiCaboVerdeTypesAttribute), false)
                .Cast<RequiredForPkiCaboVerdeTypesAttribute>().SelectMany(a => a.Types);

            if (requiredForTypes.Contains(effectiveType))
            {
                var propValue = prop.GetValue(certParams) as string;
                // Null and empty values fail, but a value of only whitespace passes.
                if (string.IsNullOrEmpty(propValue))
                    throw new ApiException(ErrorCodes.CertificateFormattingError, $"The {prop.Name} field must be filled for {type} certificates");
            }
        }

        // The parameters are returned unchanged; this method only validates.
        return certParams;
    }

    /// <summary>
    /// Each of the three template fields that differs adds one change holding the old and new
    /// value, so identical templates give an empty list.
    /// </summary>
    protected override List<EntityChange> CompareTemplates(PkiCaboVerdeTemplateParameters currentParameters, PkiCaboVerdeTemplateParameters newParameters)
    {
        var changes = new List<EntityChange>();
        if (newParameters.Type != currentParameters.Type)
            changes.Add(new EntityChange(nameof(PkiCaboVerdeTemplateParameters.Type), currentParameters.Type, newParameters.Type));

        if (newParameters.IsFaturaEletronica != currentParameters.IsFaturaEletronica)
            changes.Add(new EntityChange(nameof(PkiCaboVerdeTemplateParameters.IsFaturaEletronica), currentParameters.IsFaturaEletronica, newParameters.IsFaturaEletronica));

        if (newParameters.CustomTypeDenominator != currentParameters.CustomTypeDenominator)
            changes.Add(new EntityChange(nameof(PkiCaboVerdeTemplateParameters.CustomTypeDenominator), currentParameters.CustomTypeDenominator, newParameters.CustomTypeDenominator));

        return changes;
    }

    protected override PkiCaboVerdeCertificateParameters DecodePKCertificate(PKCertificate certificate)
    {
        // Find the type of the certificate
        PkiCaboVerdeCertificateTypes? foundType = null;
        // Organizational-unit values; one of them is expected to be the type denominator, and the
        // matched one is removed below.
        var typeDenominators = certificate.SubjectName.GetValues("2.5.4.11");
        // The break leaves only the inner loop, so every type is tried and a later match
        // overwrites foundType. A matched value is removed, so one OU value is never matched
        // twice. For example, SeloPublico with the flag and Selo share "Fatura Eletronica", and
        // whichever comes first in enum order takes that value.
        foreach (var type in Enum.GetValues(typeof(PkiCaboVerdeCertificateTypes)).Cast<PkiCaboVerdeCertificateTypes>())
        {
            foreach (var isFaturaEletronica in new bool[] { false, true })
            {
                // Diacritics are removed and case is ignored, so "Selo Electronico Qualificado"
                // still matches the accented standard text.
                var typeDenominatorNormalized = getStandardTypeDenominator(type, isFaturaEletronica).RemoveDiacritics();
                var foundDenominator = typeDenominators.FirstOrDefault(v => v.RemoveDiacritics().Equals(typeDenominatorNormalized, StringComparison.OrdinalIgnoreCase));
                if (foundDenominator != null)
                {
                    foundType = type;
                    typeDenominators.Remove(foundDenominator);
                    break;
                }
            }
        }

        // No denominator matched, for example when a custom denominator was used, so the type is
        // inferred from the qualified statements.
        foundType ??= inferType(certificate);

        // After the type denominator is removed, the first OU left is the one FormatPKCertificate
        // added second. The electronic-invoice flag is not restored here.
        var certParams = new PkiCaboVerdeCertificateParameters()
        {
            Type = foundType.Value,
            CountryCode = certificate.SubjectName.Country,
            Organization = certificate.SubjectName.Organization,
            OrganizationalUnit = typeDenominators.FirstOrDefault(),
            Locality = certificate.SubjectName.Locality,
            StateName = certificate.SubjectName.StateName,
            Title = certificate.SubjectName.Title,
            GivenNames = certificate.SubjectName.GivenName,
            Surnames = certificate.SubjectName.Surname,
            EmailAddress = certificate.SubjectName.EmailAddress,
        };

        if (foundType == PkiCaboVerdeCertificateTypes.Singular)
        {
            // For example, "CV-123456" gives the country code "CV" and the number "123456"; an
            // electronic-invoice identification therefore reads back with "CV" as its country
            // code.
            if (tryParseIdentificationTypeAndNumber(certificate.SubjectName.GetValue(UniqueIdentifierOid), out var identificationCountryCode, out var identification))
            {
                certParams.IdentificationCountryCode = identificationCountryCode;
                certParams.Identification = identification;
            }

            certParams.Nif = certificate.SubjectName.GetValue(AssinaturaDigitalNifFieldOid);
            // Drops the "CV-" prefix added for electronic-invoice certificates, so the stored NIF
            // matches what was entered.
            if (certParams.Nif.StartsWith(FaturaEletronicaCountryPrefix, StringComparison.InvariantCultureIgnoreCase))
                certParams.Nif = certParams.Nif.Substring(FaturaEletronicaCountryPrefix.Length);
        }
        else if (foundType == PkiCaboVerdeCertificateTypes.Auth)
        {
            certParams.Nif = certificate.SubjectName.SerialNumber;
        }
        else
        {
            if (tryParseIdentificationTypeAndNumber(certificate.SubjectName.OrganizationIdentifier, out var identificationCountryCode, out var identification))
            {
                certParams.IdentificationCountryCode = identificationCountryCode;
                certParams.Identification = identification;
            }

            // For seal types the common name is the trade name rather than a person's name.
            certParams.OrganizationTradeName = certificate.SubjectName.CommonName;
        }

        return certParams;
    }

    /// <summary>
    /// Electronic signature maps to Singular and electronic seal to SeloPublico. No statement, or
    /// any other kind, maps to Auth, which matches Auth certificates being issued without qualified
    /// statements. Selo is never inferred.
    /// </summary>
    private static PkiCaboVerdeCertificateTypes inferType(PKCertificate certificate)
    {
        var statement = certificate.Extensions.GetQualifiedCertificateStatements();
        if (statement?.CertificateType == QualifiedCertificateType.ElectronicSignature)
            return PkiCaboVerdeCertificateTypes.Singular;

        if (statement?.CertificateType == QualifiedCertificateType.ElectronicSeal)
            return PkiCaboVerdeCertificateTypes.SeloPublico;

        return PkiCaboVerdeCertificateTypes.Auth;
    }

    protected override void FormatPKCertificate(PKCertificateGenerator certGen, PkiCaboVerdeCertificateParameters certParams, PkiCaboVerdeTemplateParameters templateParams, KeyMedia? keyMedia)
    {
        var type = getType(certParams, templateParams, out var isFaturaEletronica);
        var isPessoaSingular = GetIsPessoaSingular(type);

        // Auth certificates get digital signature only; every other type gets content commitment
        // plus key encipherment.
        certGen.KeyUsage = type == PkiCaboVerdeCertificateTypes.Auth ? Melsano.Pki.KeyUsage.DigitalSignature :
            Melsano.Pki.KeyUsage.ContentCommitment | Melsano.Pki.KeyUsage.KeyEncipherment;

        certGen.ExtendedKeyUsage = type == PkiCaboVerdeCertificateTypes.Auth ? Melsano.Pki.ExtendedKeyUsage.ClientAuthentication :
            Melsano.Pki.ExtendedKeyUsage.EmailProtection;

        var subjectOidsAndValues = new NameValueCollection();
        subjectOidsAndValues.Add("1.2.840.113549.1.9.1", certParams.EmailAddress.Trim());
        subjectOidsAndValues.Add("2.5.4.6", certParams.CountryCode);
        if (!string.IsNullOrEmpty(certParams.Organization))
            subjectOidsAndValues.Add("2.5.4.10", normalizeName(certParams.Organization));

        // A custom denominator replaces the standard one. Decoding then cannot match it, so the
        // type falls back to inferType and the custom text becomes OrganizationalUnit.
        subjectOidsAndValues.Add("2.5.4.11", Util.Coalesce(certParams.CustomTypeDenominator, templateParams?.CustomTypeDenominator) ?? getStandardTypeDenominator(type, isFaturaEletronica));
        // NameValueCollection.Add appends a second value under the same OID, after the type
        // denominator; decoding relies on this order.
        if (!string.IsNullOrEmpty(certParams.OrganizationalUnit))
            subjectOidsAndValues.Add("2.5.4.11", normalizeName(certParams.OrganizationalUnit));

        // Locality and state are written only for Singular, not for Auth.
        if (type == PkiCaboVerdeCertificateTypes.Singular && !string.IsNullOrEmpty(certParams.Locality))
            subjectOidsAndValues.Add("2.5.4.7", normalizeName(certParams.Locality));

        if (type == PkiCaboVerdeCertificateTypes.Singular && !string.IsNullOrEmpty(certParams.StateName))
            subjectOidsAndValues.Add("2.5.4.8", normalizeName(certParams.StateName));

        if (isPessoaSingular && !string.IsNullOrEmpty(certParams.Title))
            subjectOidsAndValues.Add("2.5.4.12", normalizeName(certParams.Title));

        // Both person types get surname, given name and a full name of the form "GivenNames
        // Surnames" as the common name.
        if (isPessoaSingular)
        {
            subjectOidsAndValues.Add("2.5.4.4", normalizeName(certParams.Surnames));
            subjectOidsAndValues.Add("2.5.4.42", normalizeName(certParams.GivenNames));
            subjectOidsAndValues.Add("2.5.4.3", getNormalizedFullName(certParams));
        }
        else
        {
            subjectOidsAndValues.Add("2.5.4.3", normalizeName(certParams.OrganizationTradeName));
        }

        // For example, NIF "123456" with the electronic-invoice flag set is written as
        // "CV-123456".
        if (type == PkiCaboVerdeCertificateTypes.Singular)
            subjectOidsAndValues.Add(AssinaturaDigitalNifFieldOid, (isFaturaEletronica ? FaturaEletronicaCountryPrefix : string.Empty) + normalizeIdentifier(certParams.Nif));

        // Where the identification goes depends on the type: uniqueIdentifier for Singular, the
        // NIF in serialNumber for Auth, and organizationIdentifier for seals.
        if (type == PkiCaboVerdeCertificateTypes.Singular)
            subjectOidsAndValues.Add(UniqueIdentifierOid, getIdentification(certParams, isFaturaEletronica));
        else if (type == PkiCaboVerdeCertificateTypes.Auth)
            subjectOidsAndValues.Add("2.5.4.5", normalizeIdentifier(certParams.Nif));
        else
            subjectOidsAndValues.Add("2.5.4.97", getIdentification(certParams, isFaturaEletronica));

        certGen.SubjectName = NameGenerator.GenerateFromOidsAndValues(subjectOidsAndValues, NameGeneratorTypePolicies.Html);

        // Qualified statements are added only for Singular and seal types.
        if (type == PkiCaboVerdeCertificateTypes.Singular || isSelo(type))
        {
            certGen.AddQualifiedCertificateStatement(QualifiedCertificateStatement.Compliance);

            // The qualified-device statement is added only for PKCS#11 or token key media; a null
            // keyMedia gets none.
            if (keyMedia == KeyMedia.Pkcs11 || keyMedia == KeyMedia.Token)
                certGen.AddQualifiedCertificateStatement(QualifiedCertificateStatement.QualifiedDevice);

            // The certificate-type statement is what inferType reads when the type denominator
            // cannot be matched.
            certGen.AddQualifiedCertificateStatement(new CertificateTypeQualifiedCertificateStatement(
                    type == PkiCaboVerdeCertificateTypes.Singular ? QualifiedCertificateType.ElectronicSignature : QualifiedCertificateType.ElectronicSeal)
                );
        }

        certGen.EndEntityBasicConstraintsCritical = true;
    }

    protected override CertificateCommonParameters GetCommonParametersAsync(PkiCaboVerdeCertificateParameters certParams, PkiCaboVerdeTemplateParameters templateParams)
    {
        var type = getType(certParams, templateParams, out var isFaturaEletronica);
        // Keywords skip null and empty values. Auth uses the NIF as its identifier because it has
        // no formatted identification.
        var result = new CertificateCommonParameters()
        {
            CertificateType = getStandardTypeDenominator(type, isFaturaEletronica),
            EmailAddress = certParams.EmailAddress,
            SubjectDisplayName = GetIsPessoaSingular(type) ? getNormalizedFullName(certParams) : certParams.OrganizationTradeName,
            SubjectIdentifier = type == PkiCaboVerdeCertificateTypes.Auth ? certParams.Nif : getIdentification(certParams, isFaturaEletronica),
            Keywords = new[] { certParams.Identification, certParams.Nif, certParams.EmailAddress }
                .Where(k => !string.IsNullOrEmpty(k)),
        };

        // For example, "Ana Lopes" with identifier "CV12345" gives the alias "Ana Lopes
        // (CV12345)".
        result.Alias = result.SubjectDisplayName + " (" + result.SubjectIdentifier + ")";
        return result;
    }

    private static PkiCaboVerdeCertificateTypes getType(PkiCaboVerdeCertificateParameters certParams, PkiCaboVerdeTemplateParameters templateParams, out bool isFaturaEletronica)
    {
        // The flag falls back from the certificate parameters to the template and then to false;
        // the type falls back the same way but throws if both are missing.
        isFaturaEletronica = certParams.IsFaturaEletronica ?? templateParams?.IsFaturaEletronica ?? false;
        return certParams.Type ??
            templateParams?.Type ??
            throw new ApiException(ErrorCodes.CertificateFormattingError, $"The type of the certificate must be specified either on the certificate parameters or on the template parameters");
    }

    /// <summary>
    /// Auth also counts as a natural person, so it gets personal name fields instead of a trade
    /// name.
    /// </summary>
    private static bool GetIsPessoaSingular(PkiCaboVerdeCertificateTypes type)
        => type switch
        {
            PkiCaboVerdeCertificateTypes.Singular => true,
            PkiCaboVerdeCertificateTypes.Auth => true,
            _ => false,
        };

    private static bool isSelo(PkiCaboVerdeCertificateTypes type)
        => type switch
        {
            PkiCaboVerdeCertificateTypes.SeloPublico => true,
            PkiCaboVerdeCertificateTypes.Selo => true,
            _ => false,
        };

    /// <summary>
    /// Selo always uses the electronic-invoice denominator, whatever the flag says; any other enum
    /// value throws.
    /// </summary>
    private static string getStandardTypeDenominator(PkiCaboVerdeCertificateTypes type, bool isFaturaEletronica)
        => type switch
        {
            PkiCaboVerdeCertificateTypes.Auth => "Certificado para pessoa singular - Autenticação",
            PkiCaboVerdeCertificateTypes.Singular => "Certificado para pessoa singular - " + (isFaturaEletronica ? "Fatura Eletronica" : "Assinatura Qualificada"),
            PkiCaboVerdeCertificateTypes.SeloPublico => isFaturaEletronica ? "Fatura Eletronica" : "Selo Electrónico Qualificado",
            PkiCaboVerdeCertificateTypes.Selo => "Fatura Eletronica",
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };

    private static string getNormalizedFullName(PkiCaboVerdeCertificateParameters certParams)
        => normalizeName(certParams.GivenNames + " " + certParams.Surnames);

    /// <summary>
    /// With the flag set the result is "CV-" plus the number, whatever IdentificationCountryCode
    /// holds; otherwise it is the country code and number with no separator, for example "CV" and
    /// "12345" give "CV12345".
    /// </summary>
    private static string getIdentification(PkiCaboVerdeCertificateParameters certParams, bool isFaturaEletronica)
        => string.Join(string.Empty, [isFaturaEletronica ? FaturaEletronicaCountryPrefix : normalizeIdentifier(certParams.IdentificationCountryCode), normalizeIdentifier(certParams.Identification)]);

    /// <summary>
    /// Needs more than two characters; a value such as "CV" alone fails and leaves both outputs
    /// null. Only one leading hyphen after the country code is removed.
    /// </summary>
    private static bool tryParseIdentificationTypeAndNumber(string serialNumber, out string countryCode, out string number)
    {
        if (serialNumber.Length > 2)
        {
            countryCode = serialNumber.Substring(0, 2);
            number = serialNumber.Substring(2);
            if (number.StartsWith("-"))
                number = number.Substring(1);

            return true;
        }

        countryCode = null;
        number = null;
        return false;
    }

    /// <summary>
    /// Only surrounding whitespace is removed.
    /// </summary>
    private static string normalizeName(string s)
        => s.Trim();

    /// <summary>
    /// Trims first and then passes the value to Util.RemovePunctuation.
    /// </summary>
    private static string normalizeIdentifier(string s)
        => Util.RemovePunctuation(s.Trim());
}
