/*
 * Formats certificates for the Daltalin profile on top of the PKI Brazil base formatter. Each
 * override runs the base logic first and then adds the certificate type or the phone number. The
 * certificate type is carried in the certificate as a policy OID: getCertificatePolicyOid maps a
 * type to its OID when issuing, and tryGetCertificateType reverses that mapping when decoding.
 * ValidateOrder rejects types that have no OID and, when the template forbids custom types, any
 * type other than the template's.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

using NameModel = Melsano.Pki.Issuer.NameModel;
namespace Melsano.Amplia.Site.CertificateFormatting
{
    public class DaltalinCertificateFormatter : PkiBrazilBaseCertificateFormatter<DaltalinCertificateParameters, DaltalinTemplateParameters>
    {
        public DaltalinCertificateFormatter(ILogger<DaltalinCertificateFormatter> logger,
            IPhoneNumberHandler phoneNumberHandler) : base(logger, phoneNumberHandler)
        {
        }

        /// <summary>
        /// Extends the base subject name with the order's phone number, which is copied as given,
        /// including null.
        /// </summary>
        protected override NameModel GenerateSubjectNameModel(DaltalinCertificateParameters certParams,
            DaltalinTemplateParameters templateParams)
        {
            var nameModel = base.GenerateSubjectNameModel(certParams, templateParams);
            nameModel.TelephoneNumber = certParams.PhoneNumber;
            return nameModel;
        }

        /// <summary>
        /// Fixes country, organization and certificate type, and every Allow flag is false, so this
        /// template lets orders override none of these fields.
        /// </summary>
        protected override DaltalinTemplateParameters GetDefaultTemplate()
        {
            return new DaltalinTemplateParameters()
            {
                Country = "BR",
                Organization = "Colegio Notarial do Brasil",
                OrganizationalUnits = [],
                AllowCustomCountry = false,
                AllowCustomOrganization = false,
                AllowCustomOrganizationalUnits = false,
                CertificateType = DaltalinCertificateTypes.A3End,
                AllowCustomCertificateType = false
            };
        }

        /// <summary>
        /// Only the first certificate policy is examined. If the certificate has none, or the OID
        /// matches no known type, CertificateType keeps whatever the base decode set.
        /// </summary>
        protected override DaltalinCertificateParameters DecodePKCertificate(PKCertificate certificate)
        {
            var result = base.DecodePKCertificate(certificate);
            result.PhoneNumber = certificate.SubjectName.GetValue("2.5.4.20");
            var policyOid = certificate.Extensions.GetCertificatePolicies().FirstOrDefault()?.PolicyId;
            if (!string.IsNullOrEmpty(policyOid) && tryGetCertificateType(policyOid, out var type))
            {
                result.CertificateType = type;
            }
            return result;
        }

        protected override DaltalinCertificateParameters ValidateOrder(DaltalinCertificateParameters certParams, DaltalinTemplateParameters templateParams)
        {
            // Base validation runs first, and the parameters it returns are the ones checked and
            // returned here.
            certParams = base.ValidateOrder(certParams, templateParams);
            if (certParams.CertificateType.HasValue)
            {
                try
                {
                    // Called only for its exception: a value with no OID mapping, such as an
                    // integer cast to the enum that matches no member, is turned into a
                    // ValidationError.
                    getCertificatePolicyOid(certParams.CertificateType.Value);
                }
                catch (NotSupportedException)
                {
                    throw new ApiException(ErrorCodes.ValidationError,
                        $"Bad {nameof(DaltalinCertificateParameters.CertificateType)}: {certParams.CertificateType}");
                }
            }
            if (templateParams != null)
            {
                // Enforce AllowCustomCertificateType
                if (!templateParams.AllowCustomCertificateType)
                {
                    // An order without a type passes; an order with a type passes only when it
                    // equals the template's type.
                    if (certParams.CertificateType is {} certType && certType != templateParams.CertificateType)
                    {
                        throw new ApiException(ErrorCodes.TemplateRestriction,
                            $"The template forbids a {nameof(DaltalinCertificateParameters.CertificateType)} other than {templateParams.CertificateType} (hint: omit the {nameof(DaltalinCertificateParameters.CertificateType)} field)");
                    }
                }
            }
            return certParams;
        }

        protected override List<EntityChange> CompareTemplates(DaltalinTemplateParameters currentParameters, DaltalinTemplateParameters newParameters)
        {
            var result = base.CompareTemplates(currentParameters, newParameters);
            // Adds only the DALTALIN-specific fields to the changes the base comparison reports.
            if (newParameters.CertificateType != currentParameters.CertificateType)
            {
                result.Add(new EntityChange(nameof(DaltalinTemplateParameters.CertificateType),
                    currentParameters.CertificateType, newParameters.CertificateType));
            }
            if (newParameters.AllowCustomCertificateType != currentParameters.AllowCustomCertificateType)
            {
                result.Add(new EntityChange(nameof(DaltalinTemplateParameters.AllowCustomCertificateType),
                    currentParameters.AllowCustomCertificateType, newParameters.AllowCustomCertificateType));
            }
            return result;
        }

        protected override void FormatPKCertificate(PKCertificateGenerator certGen, DaltalinCertificateParameters certParams,
            DaltalinTemplateParameters templateParams, KeyMedia? keyMedia)
        {
            base.FormatPKCertificate(certGen, certParams, templateParams, null);
            // The order's type wins over the template's, and if both are null no certificate
            // policy is added.
            if ((certParams.CertificateType ?? templateParams?.CertificateType) is { } certType)
            {
                certGen.AddCertificatePolicy(getCertificatePolicyOid(certType));
            }
        }

        /// <summary>
        /// Each of the four supported types maps to its own policy OID, and any other value throws
        /// NotSupportedException, which ValidateOrder relies on.
        /// </summary>
        private static string getCertificatePolicyOid(DaltalinCertificateTypes certType)
        {
            return certType switch
            {
                DaltalinCertificateTypes.A1End    => "1.3.6.1.4.1.51928.1.1",
                DaltalinCertificateTypes.A3End    => "1.3.6.1.4.1.51928.1.2",
                DaltalinCertificateTypes.A3BitDoc => "1.3.6.1.4.1.51928.1.3",
                DaltalinCertificateTypes.A3        => "1.3.6.1.4.1.51928.1.4",
                _ => throw new NotSupportedException($"Unsupported DaltalinCertificateType: {certType}")
            };
        }

        /// <summary>
        /// Reverse lookup that scans every enum member and compares its OID with the given one.
        /// When nothing matches, it returns false with certType set to the enum default, so callers
        /// must check the result before using certType.
        /// </summary>
        private static bool tryGetCertificateType(string policyOid, out DaltalinCertificateTypes certType)
        {
            foreach (DaltalinCertificateTypes type in Enum.GetValues(typeof(DaltalinCertificateTypes)))
            {
                if (policyOid == getCertificatePolicyOid(type))
                {
                    certType = type;
                    return true;
                }
            }
            certType = default;
            return false;
        }
    }
}
