/*
 * Issues and reads student attribute certificates; the public key certificate paths throw
 * NotSupportedException. ValidateOrder requires an EEA and an Institution, taken from the order or
 * from the template default. It also applies the template's locks on custom values and requires
 * the institution fields the order supplies. FormatAttributeCertificate then prefers order values
 * over template defaults, builds the holder name and adds two raw encoded attributes.
 * DecodeAttributeCertificate reads those attributes and the holder name back into order
 * parameters. CompareTemplates lists the template fields that differ between two versions.
 */
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.CertificateFormatting;

public class CieCertificateFormatter : BaseCertificateFormatter<CieCertificateParameters, CieTemplateParameters>
{
    private readonly ILogger<CieCertificateFormatter> logger;

    /// <summary>
    /// Only attribute certificates are supported, which matches the NotSupportedException in
    /// FormatPKCertificate and DecodePKCertificate.
    /// </summary>
    protected override bool SupportsAttributeCertificates => true;
    protected override bool SupportsPublicKeyCertificates => false;

    public CieCertificateFormatter(ILogger<CieCertificateFormatter> logger) =>
        this.logger = logger;

    /// <summary>
    /// The default template allows a custom EEA; its other fields keep whatever defaults their type
    /// sets.
    /// </summary>
    protected override CieTemplateParameters GetDefaultTemplate() => new CieTemplateParameters() { AllowCustomEEA = true };

    protected override List<EntityChange> CompareTemplates(CieTemplateParameters currentParameters, CieTemplateParameters newParameters)
    {
        var changes = new List<EntityChange>();
        if (newParameters.EEA != currentParameters.EEA)
            changes.Add(new EntityChange(nameof(CieTemplateParameters.EEA), currentParameters.EEA, newParameters.EEA));
        if (newParameters.AllowCustomEEA != currentParameters.AllowCustomEEA)
            changes.Add(new EntityChange(nameof(CieTemplateParameters.AllowCustomEEA), currentParameters.AllowCustomEEA, newParameters.AllowCustomEEA));
        if (newParameters.AllowCustomInstitution != currentParameters.AllowCustomInstitution)
            changes.Add(new EntityChange(nameof(CieTemplateParameters.AllowCustomInstitution), currentParameters.AllowCustomInstitution, newParameters.AllowCustomInstitution));
        // Institution fields are compared through null-conditional access, so a missing
        // institution and one whose field is null count as equal. The change is recorded under the
        // bare field name (Name, City, State) with no Institution prefix.
        if (newParameters.Institution?.Name != currentParameters.Institution?.Name)
            changes.Add(new EntityChange(nameof(CieInstitution.Name), currentParameters.Institution?.Name, newParameters.Institution?.Name));
        if (newParameters.Institution?.City != currentParameters.Institution?.City)
            changes.Add(new EntityChange(nameof(CieInstitution.City), currentParameters.Institution?.City, newParameters.Institution?.City));
        if (newParameters.Institution?.State != currentParameters.Institution?.State)
            changes.Add(new EntityChange(nameof(CieInstitution.State), currentParameters.Institution?.State, newParameters.Institution?.State));
        return changes;
    }

    protected override CertificateCommonParameters GetCommonParametersAsync(CieCertificateParameters certParams, CieTemplateParameters templateParams)
    {
        var data = new CertificateCommonParameters();
        // Example: Name "Ana Souza" and RegistrationNumber "2024" give the alias "Ana Souza
        // (2024)".
        data.Alias = certParams.Name + " (" + certParams.RegistrationNumber + ")";
        // Only the Cpf is stored as a search keyword.
        data.Keywords = new string[] { certParams.Cpf };
        return data;
    }

    protected override void FormatPKCertificate(
        PKCertificateGenerator certGen,
        CieCertificateParameters certParams,
        CieTemplateParameters templateParams,
        KeyMedia? keyMedia)
    {
        throw new NotSupportedException();
    }

    protected override CieCertificateParameters ValidateOrder(CieCertificateParameters certParams, CieTemplateParameters templateParams)
    {
        // When the order has no EEA, the template must supply one, because
        // FormatAttributeCertificate falls back to it.
        if (string.IsNullOrEmpty(certParams.EEA))
        {
            if (string.IsNullOrEmpty(templateParams?.EEA))
                throw new ApiException(ErrorCodes.BadRequest, "No EEA was specified and no default value is defined");
        }

        // When custom EEAs are locked, an order EEA passes only if it equals the template's EEA,
        // or if the template has none. Example: with template EEA "X", an order with "Y" throws,
        // "X" passes, and an empty one later uses "X".
        if (templateParams?.AllowCustomEEA == false && !string.IsNullOrEmpty(certParams.EEA))
        {
            if (!string.IsNullOrEmpty(templateParams?.EEA))
            {
                if (certParams.EEA != templateParams?.EEA)
                    throw new ApiException(ErrorCodes.BadRequest, "The template does not allow a custom EEA to be specified");
            }
        }

        if (certParams.Institution == null)
        {
            if (templateParams?.Institution == null)
                throw new ApiException(ErrorCodes.BadRequest, "No Institution was specified and no default value is defined");
        }

        // With the lock on and a template institution set, any institution in the order is
        // rejected, even one identical to the template's.
        if (templateParams?.AllowCustomInstitution == false)
        {
            if (templateParams?.Institution != null && certParams.Institution != null)
                throw new ApiException(ErrorCodes.BadRequest, "The template does not allow a custom Institution to be specified");
        }

        // Required fields are checked only on the order's institution; a template institution is
        // used as stored.
        if (certParams.Institution != null)
        {
            if (string.IsNullOrEmpty(certParams.Institution.Name))
                throw new ApiException(ErrorCodes.BadRequest, "The field Institution.Name is required");
            if (string.IsNullOrEmpty(certParams.Institution.City))
                throw new ApiException(ErrorCodes.BadRequest, "The field Institution.City is required");
            if (string.IsNullOrEmpty(certParams.Institution.State))
                throw new ApiException(ErrorCodes.BadRequest, "The field Institution.State is required");
        }

        return certParams;
    }

    protected override void FormatAttributeCertificate(
        AttributeCertificateGenerator certGen,
        CieCertificateParameters certParams,
        CieTemplateParameters templateParams,
        PKCertificate issuer)
    {
        // The order's EEA wins, and the template's EEA is used only when the order's is null or
        // empty.
        var eea = !string.IsNullOrEmpty(certParams.EEA)
            ? certParams.EEA
            : templateParams.EEA;
        // The name is trimmed and has diacritics and punctuation removed before it goes into the
        // holder name. DecodeAttributeCertificate therefore returns this simplified form, not the
        // name as ordered.
        var simpleName = Util.RemovePunctuation(certParams.Name.Trim().RemoveDiacritics());

        // The EEA becomes the OU and is inserted unchanged; the simplified name becomes the CN.
        var subjectName = string.Format(
            "C=BR, O=ICP-Brasil, OU={0}, CN={1}",
            eea, simpleName);
        certGen.SetHolderName(NameGenerator.GenerateFromDNString(subjectName, NameGeneratorTypePolicies.List));

        var studentIdentity = new CieStudentIdentity
        {
            Cpf = certParams.Cpf,
            DataNascimento = certParams.BirthDate,
            Matricula = certParams.RegistrationNumber,
            RG = certParams.IDNumber,
            RGEmissor = certParams.IDIssuer,
            RGEmissorUF = certParams.IDIssuerState
        };
        // Identity fields are encoded under the first OID and course and institution data under
        // the second. DecodeAttributeCertificate reads both back with the matching Decode methods.
        certGen.AddRawAttribute("2.16.76.1.10.1", studentIdentity.Encode());

        // The order's institution wins over the template's. ValidateOrder ensures that at least
        // one of them is non-null.
        var institution = certParams.Institution ?? templateParams.Institution;
        var studentData = new CieStudentData
        {
            Curso = certParams.Course,
            GrauEscolaridade = certParams.Degree,
            InstituicaoEnsino = institution.Name,
            InstituicaoEnsinoCidade = institution.City,
            InstituicaoEnsinoUF = institution.State
        };
        certGen.AddRawAttribute("2.16.76.1.10.2", studentData.Encode());
    }

    protected override CieCertificateParameters DecodePKCertificate(PKCertificate certificate) =>
        throw new NotSupportedException();

    /// <summary>
    /// Reverses FormatAttributeCertificate: the name comes from the holder CN, the EEA from the OU,
    /// and a new CieInstitution is always built from the encoded data.
    /// </summary>
    protected override CieCertificateParameters DecodeAttributeCertificate(AttributeCertificate certificate)
    {
        var studentData = CieStudentData.Decode(certificate.Attributes);
        var studentIdentity = CieStudentIdentity.Decode(certificate.Attributes);
        var subject = certificate.HolderName.GetName();

        var cVars = new CieCertificateParameters
        {
            Name = subject.CommonName,
            EEA = subject.OrganizationUnit,
            BirthDate = studentIdentity.DataNascimento,
            Cpf = studentIdentity.Cpf,
            RegistrationNumber = studentIdentity.Matricula,
            IDNumber = studentIdentity.RG,
            IDIssuer = studentIdentity.RGEmissor,
            IDIssuerState = studentIdentity.RGEmissorUF,
            Institution = new CieInstitution
            {
                Name = studentData.InstituicaoEnsino,
                City = studentData.InstituicaoEnsinoCidade,
                State = studentData.InstituicaoEnsinoUF
            },
            Degree = studentData.GrauEscolaridade,
            Course = studentData.Curso
        };

        return cVars;
    }
}
