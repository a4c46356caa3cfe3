/*
 * Turns SSL certificate orders into issued certificates and turns issued certificates back into
 * order parameters. ValidateOrder rejects orders with no DNS names, malformed DNS names or bad
 * qualified-statement values. FormatPKCertificate fills a PKCertificateGenerator with the subject,
 * SAN, key usages, qualified statements and optional CAB Forum extension. For key usages, extended
 * key usages and qualified statements, the order's value wins, then the template's, then the
 * static defaults where defaults exist. DecodePKCertificate reads the same fields back from a
 * certificate, and CompareTemplates reports which template fields differ.
 */
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki.Asn1;
using Melsano.Pki.Issuer;
using Melsano.Pki;
using Melsano.Amplia.Site.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Collections.Specialized;

namespace Melsano.Amplia.Site.CertificateFormatting
{
    public class SslCertificateFormatter : BaseCertificateFormatter<SslCertificateParameters, SslTemplateParameters>
    {
        /// <summary>
        /// Last fallback for the key usage when neither the order nor the template sets one;
        /// GetDefaultTemplate also hands this list out.
        /// </summary>
        private static readonly List<KeyUsages> DefaultKeyUsages = new List<KeyUsages>
        {
            KeyUsages.DigitalSignature,
            KeyUsages.KeyEncipherment
        };

        /// <summary>
        /// Last fallback for the extended key usage, used the same way as DefaultKeyUsages.
        /// </summary>
        private static readonly List<ExtendedKeyUsages> DefaultExtendedKeyUsages = new List<ExtendedKeyUsages>
        {
            ExtendedKeyUsages.ClientAuth,
            ExtendedKeyUsages.ServerAuth
        };

        private class Oids
        {
            // CAB Forum OID for Organization Identifier
            public const string CabForumOrganizationIdentifierExtension = "2.23.140.3.1";
        }

        /// <summary>
        /// Encoded as an ASN.1 SEQUENCE whose element order comes from the index in each attribute,
        /// not from the property order.
        /// </summary>
        [Asn1Sequence]
        private class CabForumOrganizationIdentifier
        {
            [Asn1SequenceElement(0, Asn1PrimitiveTypes.PrintableString)]
            public string RegistrationSchemeIdentifier { get; set; }

            [Asn1SequenceElement(1, Asn1PrimitiveTypes.PrintableString)]
            public string RegistrationCountry { get; set; }

            /// <summary>
            /// The only element that may be null, and the only one encoded as UTF8String rather
            /// than PrintableString.
            /// </summary>
            [Asn1SequenceElement(2, Asn1PrimitiveTypes.UTF8String)]
            public string? RegistrationReference { get; set; }
        }
        
        private readonly ILogger<SslCertificateFormatter> logger;
        private readonly ModelConverter modelConverter;

        public SslCertificateFormatter(ILogger<SslCertificateFormatter> logger, ModelConverter modelConverter)
        {
            this.logger = logger;
            this.modelConverter = modelConverter;
        }
        
        /// <summary>
        /// Returns one EntityChange per differing field, so an empty list means the templates match
        /// on key usages, extended key usages and qualified statements.
        /// </summary>
        protected override List<EntityChange> CompareTemplates(SslTemplateParameters currentParameters,
            SslTemplateParameters newParameters)
        {
            var changes = new List<EntityChange>();

            // The null-conditional leaves a missing list as null, so two templates that both omit
            // key usages count as unchanged.
            var currentKeyUsage = currentParameters.KeyUsages?.ToPki();
            var newKeyUsage = newParameters.KeyUsages?.ToPki();
            if (currentKeyUsage != newKeyUsage)
            {
                changes.Add(new EntityChange("KeyUsages", currentKeyUsage, newKeyUsage));
            }
            
            var currentExtendedKeyUsage = currentParameters.ExtendedKeyUsages?.ToPki();
            var newExtendedKeyUsage = newParameters.ExtendedKeyUsages?.ToPki();
            if (currentExtendedKeyUsage != newExtendedKeyUsage)
            {
                changes.Add(new EntityChange("ExtendedKeyUsages", currentExtendedKeyUsage, newExtendedKeyUsage));
            }
            
            // Qualified statements are compared by their JSON text, so a missing object serializes
            // to "null" and any field difference changes the string.
            var currentQualifiedStatementsJson = JsonConvert.SerializeObject(currentParameters.QualifiedStatements);
            var newQualifiedStatementsJson = JsonConvert.SerializeObject(newParameters.QualifiedStatements);
            if (newQualifiedStatementsJson != currentQualifiedStatementsJson)
            {
                changes.Add(new EntityChange("QualifiedStatements", currentQualifiedStatementsJson, newQualifiedStatementsJson));
            }
            
            return changes;
        }

        protected override void FormatPKCertificate(PKCertificateGenerator certGen,
            SslCertificateParameters certParams, SslTemplateParameters? templateParams,
            KeyMedia? keyMedia)
        {
            // If the DN has the OrganizationIdentifier field, add the CAB Forum extension
            var cabForumAttributes = new Dictionary<string, List<string>>();
            // An OrganizationIdentifier adds both the CAB Forum extension and a subject attribute
            // with OID 2.5.4.97. For example, scheme "VAT", country "BR" and reference "123" give
            // the attribute value "VATBR-123".
            if (certParams.OrganizationIdentifier != null)
            {
                // Concat the Organization Identifier arguments as the documentation defines
                var regRef = certParams.OrganizationIdentifier.RegistrationScheme + 
                             certParams.OrganizationIdentifier.RegistrationCountry + "-" + 
                             certParams.OrganizationIdentifier.RegistrationReference;

                var ci = new CabForumOrganizationIdentifier
                {
                    RegistrationSchemeIdentifier = certParams.OrganizationIdentifier.RegistrationScheme,
                    RegistrationCountry = certParams.OrganizationIdentifier.RegistrationCountry,
                    RegistrationReference = certParams.OrganizationIdentifier.RegistrationReference
                };

                // This dictionary reaches the subject only through Util.GetNameValues, which is
                // called only when SubjectName is non-null.
                cabForumAttributes["2.5.4.97"] = new List<string>()
                {
                    regRef
                };

                // The extension carries the three parts separately as the ASN.1 sequence above,
                // while the subject attribute carries them joined.
                certGen.AddCustomExtension(Oids.CabForumOrganizationIdentifierExtension, false, ci);
            }

            // Convert certParams.SubjectName (which is a dictionary) to NameValueCollection (required by NameGenerator functions)
            var subjectName = certParams.SubjectName == null
                ? new NameValueCollection()
                : Util.GetNameValues(certParams.SubjectName, cabForumAttributes);

            // Add the DNS Name as CN=
            subjectName.Set("2.5.4.3", certParams.DnsNames.First());

            // Generate the name from the OIDs and values
            certGen.SubjectName = NameGenerator.GenerateFromOidsAndValues(subjectName, NameGeneratorTypePolicies.IssuerAllowed);

            // The SAN lists every requested DNS name, while the CN set just above holds only the
            // first one.
            certGen.SanFields = new GeneralNamesSanEncoding()
            {
                DnsNames = certParams.DnsNames
            };

            // Order value first, then template, then defaults. For example, an order without
            // KeyUsages under a template with only DigitalSignature gets only DigitalSignature.
            certGen.KeyUsage =
                (certParams.KeyUsages ?? templateParams?.KeyUsages ?? DefaultKeyUsages).ToPki();

            certGen.ExtendedKeyUsage =
                (certParams.ExtendedKeyUsages ?? templateParams?.ExtendedKeyUsages ?? DefaultExtendedKeyUsages)
                .ToPki();

            // The whole object is taken from the order or from the template with no per-field
            // merge, so an order's statements fully replace the template's.
            var qualifiedStatements = certParams.QualifiedStatements ?? templateParams?.QualifiedStatements;
            if (qualifiedStatements is not null)
            {
                // Each statement is added on its own, so any combination, including none, can
                // appear.
                if (qualifiedStatements.Compliance)
                    certGen.AddQualifiedCertificateStatement(QualifiedCertificateStatement.Compliance);

                if (qualifiedStatements.QualifiedDevice)
                    certGen.AddQualifiedCertificateStatement(QualifiedCertificateStatement.QualifiedDevice);

                if (qualifiedStatements.Type.HasValue)
                    certGen.AddQualifiedCertificateStatement(new CertificateTypeQualifiedCertificateStatement(
                        qualifiedStatements.Type.Value.ToPki()));

                if (qualifiedStatements.RetentionPeriodYears.HasValue)
                    certGen.AddQualifiedCertificateStatement(new RetentionPeriodQualifiedCertificateStatement(
                        qualifiedStatements.RetentionPeriodYears.Value));

                // An empty LegislationCountries list adds no statement, the same as a null list.
                if (qualifiedStatements.LegislationCountries?.Any() == true)
                    certGen.AddQualifiedCertificateStatement(new LegislationCountriesQualifiedCertificateStatement(
                        qualifiedStatements.LegislationCountries));
            }

            // Set on every SSL certificate, whatever the order or template says.
            certGen.EndEntityBasicConstraintsCritical = true;
        }

        protected override CertificateCommonParameters GetCommonParametersAsync(
            SslCertificateParameters certParams, SslTemplateParameters? templateParams)
        {
            // First() throws on an empty list, so this depends on ValidateOrder having required at
            // least one DNS name.
            var commonParameters = new CertificateCommonParameters
            {
                Alias = certParams.DnsNames.First(),
                Keywords = certParams.DnsNames
            };

            return commonParameters;
        }

        protected override SslCertificateParameters ValidateOrder(SslCertificateParameters certParams,
            SslTemplateParameters? templateParams)
        {
            // A null list and an empty list are both rejected here.
            if (certParams.DnsNames?.Any() != true)
            {
                throw new ApiException(ErrorCodes.MISSING_DNSNAMES, "At least one DNS name must be specified");
            }

            // Wildcard names MUST have the asterisk "*" character is the only character in the
            // left-most name component label position and only one wildcard character per entity
            // If the DNS name has this characters, they are removed for checking
            var dnsNames = certParams.DnsNames.Select(n => n.StartsWith("*.") ? n.Substring(2) : n).ToList();

            // Check if some of the DNS names are not valid
            var invalidDnsNames = dnsNames.FindAll(n => !Melsano.Amplia.Api.Validations.IsValidDnsName(n));
            // The error lists the names after the "*." prefix is removed, so "*.bad_name" is
            // reported as "bad_name".
            if (invalidDnsNames.Any())
            {
                throw new ApiException(ErrorCodes.INVALID_DNSNAMES,
                    "Invalid DNS names: " + string.Join(", ", invalidDnsNames));
            }

            // Uses the same order-then-template choice as FormatPKCertificate, so the statements
            // checked here are the ones that get encoded.
            var qualifiedStatements = certParams.QualifiedStatements ?? templateParams?.QualifiedStatements;
            if (qualifiedStatements is not null)
            {
                // Check if the qualified certificate statement type field has a valid value
                if (qualifiedStatements.Type.HasValue)
                {
                    // The result is discarded; the call is made only so that an invalid type
                    // throws here rather than while the certificate is being built.
                    qualifiedStatements.Type.Value.ToPki(); /* ToPki throws an exception if an invalid type is found */
                }

                // Check if the legislation countries are valid
                if (qualifiedStatements.LegislationCountries?.Any() == true)
                {
                    // Where is lazy, so the filter runs again for Any and again for string.Join.
                    var invalidCodes =
                        qualifiedStatements.LegislationCountries.Where(c => !Melsano.Amplia.Api.Validations.IsValidCountryCode(c));

                    if (invalidCodes.Any())
                    {
                        throw new ApiException(ErrorCodes.INVALID_LEGISLATION_COUNTRY_CODE,
                            "Bad legislation country code(s): " + string.Join(", ", invalidCodes));
                    }
                }
            }

            // Returns the same instance unchanged; the wildcard-stripped names were used only for
            // checking.
            return certParams;
        }

        /// <summary>
        /// Rebuilds order parameters from an issued certificate. OrganizationIdentifier is never
        /// set here, so the CAB Forum data is not read back.
        /// </summary>
        protected override SslCertificateParameters DecodePKCertificate(PKCertificate certificate)
        {
            var certParams = new SslCertificateParameters
            {
                DnsNames = certificate.Extensions.GetDnsNames(),
                SubjectName = modelConverter.ToModel(certificate.SubjectName)
            };

            var keyUsage = certificate.KeyUsage;
            // A certificate without the key usage extension decodes to null rather than to the
            // defaults.
            certParams.KeyUsages = keyUsage.HasValue ? modelConverter.ToModel(keyUsage.Value) : null;

            var extKeyUsage = certificate.ExtendedKeyUsage;
            certParams.ExtendedKeyUsages = extKeyUsage.HasValue ? modelConverter.ToModel(extKeyUsage.Value) : null;

            // When the certificate has no qualified statements extension, QualifiedStatements
            // stays unset.
            var ext = certificate.Extensions.GetQualifiedCertificateStatements();
            if (ext != null)
            {
                certParams.QualifiedStatements =
                    new QualifiedCertificateStatementsModel
                    {
                        Compliance = ext.HasComplianceStatement,
                        QualifiedDevice = ext.HasQualifiedDeviceStatement,
                        Type = ext.CertificateType == null
                            ? null
                            : Util.ParseQualifiedCertificateType(ext.CertificateType),
                        RetentionPeriodYears = ext.RetentionPeriodYears,
                        LegislationCountries = ext.LegislationCountries
                    };
            }

            return certParams;
        }

        /// <summary>
        /// Used as the template whenever none is supplied. It sets key usages and extended key
        /// usages but no qualified statements.
        /// </summary>
        protected override SslTemplateParameters GetDefaultTemplate()
        {
            return new SslTemplateParameters
            {
                KeyUsages = DefaultKeyUsages,
                ExtendedKeyUsages = DefaultExtendedKeyUsages
            };
        }
    }
}
