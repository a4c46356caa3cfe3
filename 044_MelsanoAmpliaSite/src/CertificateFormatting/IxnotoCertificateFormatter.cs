/*
 * Converts between Ixnoto order parameters and X.509 certificates. ValidateOrder enforces the
 * person and company identity rules. FormatPKCertificate builds the subject from the caller-given
 * Name, Organization and organizational units, and writes the identifier, phone, country, company,
 * RUC, RUP and key-media label as custom string extensions. DecodePKCertificate reads the fields
 * back through the certificate's PkiEcuador view, taking the type from PkiEcuador.CertificateType.
 * Key usage is digital signature plus content commitment.
 */
namespace Melsano.Amplia.Site.CertificateFormatting;

using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using Classes;
using System.Collections.Generic;
using System;
using System.Linq;
using NameModel = Melsano.Pki.Issuer.NameModel;

public class IxnotoCertificateFormatter : BaseCertificateFormatter<IxnotoCertificateParameters, IxnotoTemplateParameters>
{
    /// <summary>
    /// Leading prefix that encodePhoneNumber replaces with 0, so "+59322345678" is written as
    /// "022345678".
    /// </summary>
    const string EcuadorDialingCode = "+593";
    private readonly ILogger<IxnotoCertificateFormatter> logger;

    public IxnotoCertificateFormatter(ILogger<IxnotoCertificateFormatter> logger)
    {
        this.logger = logger;
    }
    protected override IxnotoTemplateParameters GetDefaultTemplate()
    {
        return new IxnotoTemplateParameters();
    }
    /// <summary>
    /// Empty strings count as missing. Persons may have no CompanyName and need a cedula or a
    /// passport, while companies need both CompanyName and Ruc.
    /// </summary>
    protected override IxnotoCertificateParameters ValidateOrder(IxnotoCertificateParameters certParams, IxnotoTemplateParameters templateParams)
    {
        if (certParams.Type == IxnotoCertificateTypes.Person)
        {
            if (!string.IsNullOrEmpty(certParams.CompanyName)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates cannot have a {nameof(certParams.CompanyName)}");
            if (string.IsNullOrEmpty(certParams.CedulaDeIdentidad) && string.IsNullOrEmpty(certParams.Passport)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates must have a {nameof(certParams.CedulaDeIdentidad)} or a {nameof(certParams.Passport)}");
            // Country is required only for passport-only persons. With a cedula present, Country
            // may be empty even when a passport is also given.
            if (string.IsNullOrEmpty(certParams.CedulaDeIdentidad) && !string.IsNullOrEmpty(certParams.Passport) && string.IsNullOrEmpty(certParams.Country)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates with passport number only must have a {nameof(certParams.Country)} parameter");
        }
        else if (certParams.Type == IxnotoCertificateTypes.Company)
        {
            if (string.IsNullOrEmpty(certParams.CompanyName)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates must have a {nameof(certParams.CompanyName)}");
            if (string.IsNullOrEmpty(certParams.Ruc)) throw new ApiException(ErrorCodes.InvalidPostBody, $"{certParams.Type} certificates must have a {nameof(certParams.Ruc)}");
        }
        else
        {
            // Unlike the CYDETOR formatter, any type other than Person or Company is rejected here.
            throw new ApiException(ErrorCodes.InvalidPostBody, $"Unknown certificate {nameof(certParams.Type)} parameter: {certParams.Type}");
        }

        return certParams;
    }
    /// <summary>
    /// Template fields are never compared, so no change is ever reported.
    /// </summary>
    protected override List<EntityChange> CompareTemplates(IxnotoTemplateParameters currentParameters, IxnotoTemplateParameters newParameters)
    {
        List<EntityChange> changeList = new List<EntityChange>();

        return changeList;
    }
    /// <summary>
    /// Name, Organization and OrganizationalUnits are not filled here. getCertificateType throws
    /// FormatException for any type other than persona natural or jurídica.
    /// </summary>
    protected override IxnotoCertificateParameters DecodePKCertificate(PKCertificate certificate)
    {
        // Fields are read through the PkiEcuador view of the certificate, not from raw extensions
        // as the CYDETOR formatter does, and the phone number is not converted back to the +593 form.
        return new IxnotoCertificateParameters()
        {
            Type = getCertificateType(certificate),
            CedulaDeIdentidad = certificate.PkiEcuador.CedulaDeIdentidad,
            Passport = certificate.PkiEcuador.Pasaporte,
            PhoneNumber = certificate.PkiEcuador.Telefono,
            Country = certificate.PkiEcuador.Pais,
            CompanyName = certificate.PkiEcuador.RazonSocial,
            Ruc = certificate.PkiEcuador.Ruc,
            Rup = certificate.PkiEcuador.Rup,
            EmailAddress = certificate.EmailAddress,
        };
    }

    /// <summary>
    /// Organization falls back to "Digital Signer" only when null, so an empty string is passed
    /// through. Unlike CYDETOR, the subject carries no locality or serial number.
    /// </summary>
    protected override void FormatPKCertificate(PKCertificateGenerator certGen, IxnotoCertificateParameters certParams, IxnotoTemplateParameters templateParams, KeyMedia? keyMedia)
    {
        certGen.AddCertificatePolicy(getPolicyOid(certParams.Type));

        var model = new NameModel()
        {
            CommonName = certParams.Name,
            OrganizationalUnit = certParams.OrganizationalUnits,
            Organization = certParams.Organization ?? "Digital Signer",
            Country = "EC",
        };

        certGen.SubjectName = NameGenerator.GenerateFromModel(model);

        if (!string.IsNullOrEmpty(certParams.EmailAddress))
        {
            certGen.SanFields = new GeneralNamesSanEncoding()
            {
                Rfc822Names = new List<string>() { certParams.EmailAddress }
            };
        }

        // A single extension holds the cedula when present, else the passport. For a company with
        // neither, the identifier is null and no extension is written.
        addExtensionIfNotEmpty(certGen, Oids.CedulaOPasaporte, getSubjectIdentifier(certParams));
        // encodePhoneNumber returns null and empty input as given, so a missing phone adds no
        // extension.
        addExtensionIfNotEmpty(certGen, Oids.Telefono, encodePhoneNumber(certParams.PhoneNumber!));
        addExtensionIfNotEmpty(certGen, Oids.Pais, certParams.Country);
        addExtensionIfNotEmpty(certGen, Oids.RazonSolcial, certParams.CompanyName);
        addExtensionIfNotEmpty(certGen, Oids.Ruc, certParams.Ruc);
        addExtensionIfNotEmpty(certGen, Oids.Rup, certParams.Rup);
        // A null keyMedia adds no Contenedor extension, and an unlisted value throws
        // NotSupportedException.
        addExtensionIfNotEmpty(certGen, Oids.Contenedor, getContenedor(keyMedia));

        // Set key usage - digital signature + content commitment
        certGen.KeyUsage = KeyUsage.DigitalSignature | KeyUsage.ContentCommitment;

        // Overwrites any extended key usage already set on certGen with null.
        certGen.ExtendedKeyUsage = null;
    }

    /// <summary>
    /// Prefers the cedula. Otherwise it returns Passport, which is null for a company that gave
    /// neither, whatever the null-forgiving operator says.
    /// </summary>
    private string getSubjectIdentifier(IxnotoCertificateParameters certParams)
    {
        if (!string.IsNullOrEmpty(certParams.CedulaDeIdentidad))
        {
            return certParams.CedulaDeIdentidad;
        }
        return certParams.Passport!;
    }
    
    /// <summary>
    /// Runs synchronously. For a company, Alias and SubjectDisplayName use CompanyName, giving
    /// "CompanyName (Ruc)". For a person they use Name and the cedula or passport, so Name "N" with
    /// only passport "P1" gives "N (P1)". Keywords drop null and empty entries and, unlike CYDETOR,
    /// include Country but no name parts.
    /// </summary>
    protected override CertificateCommonParameters GetCommonParametersAsync(IxnotoCertificateParameters certParams, IxnotoTemplateParameters templateParameters)
    {
        string? subjectIdentifier = getSubjectIdentifier(certParams);
        
        return new CertificateCommonParameters()
        {
            Alias = certParams.Type == IxnotoCertificateTypes.Company
                ? certParams.CompanyName + " (" + certParams.Ruc + ")"
                : certParams.Name + " (" + subjectIdentifier + ")",
            CertificateType = certParams.Type.ToString(),
            SubjectIdentifier = subjectIdentifier,
            SubjectDisplayName = certParams.Type == IxnotoCertificateTypes.Company
                ? certParams.CompanyName
                : certParams.Name,
            EmailAddress = certParams.EmailAddress,
            Keywords = (new[] { certParams.CedulaDeIdentidad, certParams.Passport, certParams.EmailAddress, certParams.CompanyName, certParams.Ruc, certParams.Country }).Where(k => !string.IsNullOrEmpty(k))!,
            PhoneNumber = certParams.PhoneNumber,
        };
    }

    /// <summary>
    /// Skips null or empty values, so blank fields leave no extension.
    /// </summary>
    private static void addExtensionIfNotEmpty(PKCertificateGenerator certGen, string oid, string? value)
    {
        if (!string.IsNullOrEmpty(value))
            certGen.AddRawCustomExtension(oid, false, encodeAsn1String(value));
    }

    /// <summary>
    /// Encodes as PrintableString when that encoder accepts the text, otherwise as UTF8String. The
    /// catch takes any exception from the first encoder.
    /// </summary>
    private static byte[] encodeAsn1String(string s)
    {
        try
        {
            return Asn1Util.DerEncodePrintableString(s);
        }
        catch
        {
            return Asn1Util.DerEncodeUtf8String(s);
        }
    }

    /// <summary>
    /// Maps the key media to its label. Null means no label, and any other unlisted enum value
    /// throws.
    /// </summary>
    private static string? getContenedor(KeyMedia? keyMedia)
    {
        return keyMedia switch
        {
            KeyMedia.File => "SOFTWARE-ARCHIVO",
            KeyMedia.Roaming => "HARDWARE-ROAMING",
            KeyMedia.SmartCard => "HARDWARE-TOKEN",
            KeyMedia.Mobile => "HARDWARE-MOVIL",
            null => null,
            _ => throw new NotSupportedException($"KeyMedia not supported: {keyMedia}"),
        };
    }

    /// <summary>
    /// Only a leading +593 becomes 0. Other forms, and null or empty input, are returned unchanged.
    /// </summary>
    private static string? encodePhoneNumber(string? phoneNumber)
    {
        if (string.IsNullOrEmpty(phoneNumber)) return phoneNumber;

        if (phoneNumber.StartsWith(EcuadorDialingCode))
        {
            return '0' + phoneNumber.Substring(EcuadorDialingCode.Length);
        }

        return phoneNumber;
    }

    /// <summary>
    /// A type other than Person or Company throws NotSupportedException, and ValidateOrder already
    /// rejects such types.
    /// </summary>
    private static string getPolicyOid(IxnotoCertificateTypes type)
    {
        return type switch
        {
            IxnotoCertificateTypes.Person => Oids.PersonaNaturalCerificatePolicy,
            IxnotoCertificateTypes.Company => Oids.PersonaJuridicaCerificatePolicy,
            _ => throw new NotSupportedException($"Certificate type not supported: {type}"),
        };
    }

    /// <summary>
    /// Takes the type from PkiEcuador rather than reading the policy OID directly. On an unknown
    /// type the error lists all policy IDs joined by "; ", or an empty entry when
    /// GetCertificatePolicies returns null.
    /// </summary>
    private static IxnotoCertificateTypes getCertificateType(PKCertificate certificate)
    {
        switch (certificate.PkiEcuador.CertificateType)
        {
            case EcuadorCertificateFields.CertificateTypes.PersonaNatural:
                return IxnotoCertificateTypes.Person;
            case EcuadorCertificateFields.CertificateTypes.PersonaJuridica:
                return IxnotoCertificateTypes.Company;
            default:
                throw new FormatException("Unknown Ixnoto certificate policy: " + string.Join("; ", certificate.Extensions.GetCertificatePolicies()?.Select(p => p.PolicyId) ?? new[] { "" }));
        }
    }

    /// <summary>
    /// Same OID arc and values as the CYDETOR formatter's Oids, so both formatters write the same
    /// fields at the same OIDs.
    /// </summary>
    private class Oids
    {
        // Persona Natural atributos
        public const string CedulaOPasaporte = "1.3.6.1.4.1.37947.3.1";
        public const string Nombres = "1.3.6.1.4.1.37947.3.2";
        public const string Apellido1 = "1.3.6.1.4.1.37947.3.3";
        public const string Apellido2 = "1.3.6.1.4.1.37947.3.4";
        public const string Direccion = "1.3.6.1.4.1.37947.3.7";
        public const string Telefono = "1.3.6.1.4.1.37947.3.8";
        public const string Ciudad = "1.3.6.1.4.1.37947.3.9";

        // Persona Jurídica atributos
        public const string RazonSolcial = "1.3.6.1.4.1.37947.3.10";
        public const string Ruc = "1.3.6.1.4.1.37947.3.11";
        /// <summary>
        /// Pais is written from Country for both persons and companies.
        /// </summary>
        public const string Pais = "1.3.6.1.4.1.37947.3.12";

        // Atributos generales
        public const string Rup = "1.3.6.1.4.1.37947.3.50";
        /// <summary>
        /// Holds the key-media label from getContenedor.
        /// </summary>
        public const string Contenedor = "1.3.6.1.4.1.37947.3.51";

        // Certificate policies
        public const string PersonaNaturalCerificatePolicy = "1.3.6.1.4.1.37947.2.1.1";
        public const string PersonaJuridicaCerificatePolicy = "1.3.6.1.4.1.37947.2.2.1";
    }
   
}
