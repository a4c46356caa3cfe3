/*
 * Turns custom certificate orders into issued certificates and back. ValidateOrder checks an
 * order's subject name and key usages against an optional template. FormatPKCertificate then
 * copies them onto a PKCertificateGenerator, and any value the order leaves null falls back to the
 * template's. DecodePKCertificate reads an issued certificate back into order parameters, and
 * CompareTemplates lists the fields that differ between two template versions. Subject names
 * always go through the generateName helper, so validation, formatting and common-parameter
 * extraction build names through the same Util.GenerateName call.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;


namespace Melsano.Amplia.Site.CertificateFormatting
{
    public class CustomCertificateFormatter : BaseCertificateFormatter<CustomCertificateParameters, CustomTemplateParameters>
    {
        private readonly ILogger<CustomCertificateFormatter> logger;
        private readonly ModelConverter modelConverter;
        
        public CustomCertificateFormatter(ILogger<CustomCertificateFormatter> logger, ModelConverter modelConverter)
        {
            this.logger = logger;
            this.modelConverter = modelConverter;
        }

        /// <summary>
        /// Builds one EntityChange for each template field whose value differs, holding the field
        /// name, the old value and the new value; an empty list means the two templates agree on
        /// all seven compared fields. Both key usage lists are converted with ToPki before
        /// comparing, and a null list stays null through the ?. operator, so null and non-null
        /// count as a change.
        /// </summary>
        protected override List<EntityChange> CompareTemplates(CustomTemplateParameters currentParameters, CustomTemplateParameters newParameters)
        {
            var result = new List<EntityChange>();
            var current = currentParameters.KeyUsages?.ToPki();
            var recent = newParameters.KeyUsages?.ToPki();
            if (recent != current)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.KeyUsages), current, recent));
            }
            var currentEKeys = currentParameters.ExtendedKeyUsages?.ToPki();
            var recEKeys = newParameters.ExtendedKeyUsages?.ToPki();
            if (recEKeys != currentEKeys)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.ExtendedKeyUsages), currentEKeys, recEKeys));
            }
            if (newParameters.TypeStrategy != currentParameters.TypeStrategy)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.TypeStrategy),
                    currentParameters.TypeStrategy, newParameters.TypeStrategy));
            }
            if (newParameters.AllowCustomKeyUsages != currentParameters.AllowCustomKeyUsages)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.AllowCustomKeyUsages),
                    currentParameters.AllowCustomKeyUsages, newParameters.AllowCustomKeyUsages));
            }
            if (newParameters.AllowCustomExtendedKeyUsages != currentParameters.AllowCustomExtendedKeyUsages)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.AllowCustomExtendedKeyUsages),
                    currentParameters.AllowCustomExtendedKeyUsages, newParameters.AllowCustomExtendedKeyUsages));
            }
            if (newParameters.IncludeSubjectKeyId != currentParameters.IncludeSubjectKeyId)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.IncludeSubjectKeyId),
                    currentParameters.IncludeSubjectKeyId, newParameters.IncludeSubjectKeyId));
            }
            if (newParameters.ExtendedKeyUsageCritical != currentParameters.ExtendedKeyUsageCritical)
            {
                result.Add(new EntityChange(nameof(CustomTemplateParameters.ExtendedKeyUsageCritical),
                    currentParameters.ExtendedKeyUsageCritical, newParameters.ExtendedKeyUsageCritical));
            }
            return result;
        }

        /// <summary>
        /// Recovers only the subject name and the two key usage lists; an absent KeyUsage or
        /// ExtendedKeyUsage yields null rather than an empty list, and every other order field is
        /// left unset.
        /// </summary>
        protected override CustomCertificateParameters DecodePKCertificate(PKCertificate certificate)
        {
            return new CustomCertificateParameters()
            {
                SubjectName = modelConverter.ToModel(certificate.SubjectName),
                KeyUsages = certificate.KeyUsage == null ? null : modelConverter.ToModel(certificate.KeyUsage.Value),
                ExtendedKeyUsages = certificate.ExtendedKeyUsage == null ? null : modelConverter.ToModel(certificate.ExtendedKeyUsage.Value),
            };
        }

        /// <summary>
        /// Order values take precedence: each field uses the order's value when it is non-null,
        /// otherwise the template's, and templateParams may itself be null.
        /// </summary>
        protected override void FormatPKCertificate(PKCertificateGenerator certGen, CustomCertificateParameters certParams, CustomTemplateParameters templateParams, KeyMedia? keyMedia)
        {
            certGen.SubjectName = generateName(certParams, templateParams);
            certGen.KeyUsage = (certParams.KeyUsages ?? templateParams?.KeyUsages)?.ToPki();
            certGen.ExtendedKeyUsage = (certParams.ExtendedKeyUsages ?? templateParams?.ExtendedKeyUsages)?.ToPki();
            // The is bool pattern matches only a non-null result, so when neither the order nor
            // the template sets the flag, the generator's own setting is left untouched.
            if ((certParams.IncludeSubjectKeyId ?? templateParams?.IncludeSubjectKeyId) 
                is bool includeSubjectKeyId)
            {
                certGen.IncludeSubjectKeyId = includeSubjectKeyId;
            }
            if ((certParams.ExtendedKeyUsageCritical ?? templateParams?.ExtendedKeyUsageCritical)
                is bool extendedKeyUsageCritical)
            {
                certGen.ExtendedKeyUsageCritical = extendedKeyUsageCritical;
            }
        }

        /// <summary>
        /// Returns the order unchanged or throws ApiException. The common name check runs before
        /// the template checks, so a nameless order fails with ValidationError even if its key
        /// usages would also break the template.
        /// </summary>
        protected override CustomCertificateParameters ValidateOrder(CustomCertificateParameters certParams, CustomTemplateParameters templateParams)
        {
            if (string.IsNullOrEmpty(certParams.SubjectName?.CommonName))
            {
                throw new ApiException(ErrorCodes.ValidationError,
                    "A custom certificate order must have a Common Name field on the SubjectName specification");
            }
            // Attempt to generate the name, just to check there would be no errors later on if we proceed
            generateName(certParams, templateParams);

            if (templateParams != null)
            {
                // Enforce AllowCustomKeyUsages
                if (!templateParams.AllowCustomKeyUsages)
                {
                    // A template that forbids custom key usages still accepts an order that omits
                    // them or sends an empty list, because Any() is not true then. For example,
                    // with template usages [A], an order sending [A] passes and an order sending
                    // [B] throws.
                    if (certParams.KeyUsages?.Any() == true &&
                        certParams.KeyUsages.ToPki() != templateParams.KeyUsages.ToPki())
                    {
                        throw new ApiException(ErrorCodes.TemplateRestriction,
                            "The template forbids a custom KeyUsages field (hint: omit the KeyUsages field)");
                    }
                }

                // Enforce AllowCustomExtendedKeyUsages
                if (!templateParams.AllowCustomExtendedKeyUsages)
                {
                    // Same rule as for KeyUsages: only a non-empty list whose converted value
                    // differs from the template's is rejected.
                    if (certParams.ExtendedKeyUsages?.Any() == true &&
                        certParams.ExtendedKeyUsages.ToPki() != templateParams.ExtendedKeyUsages.ToPki())
                    {
                        throw new ApiException(ErrorCodes.TemplateRestriction,
                            "The template forbids a custom ExtendedKeyUsages field (hint: omit the ExtendedKeyUsages field)");
                    }
                }
            }

            return certParams;
        }

        protected override CertificateCommonParameters GetCommonParametersAsync(CustomCertificateParameters certParams, CustomTemplateParameters templateParams)
        {
            // The name is generated without the template here, so no TypeStrategy is passed to
            // Util.GenerateName, unlike in FormatPKCertificate.
            var name = generateName(certParams);
            // The alias is the full name string cropped to 200 characters. Keywords keeps only
            // whichever of the common name and email address is non-empty, so it can be empty.
            return new CertificateCommonParameters()
            {
                Alias = name.ToString(true).Crop(200),
                CertificateType = string.Empty,
                SubjectIdentifier = name.SerialNumber,
                SubjectDisplayName = name.CommonName,
                EmailAddress = name.EmailAddress,
                Keywords = new[] { name.CommonName, name.EmailAddress }.Where(s => !string.IsNullOrEmpty(s)),
                PhoneNumber = name.GetValue("2.5.4.20")
            };
        }

        /// <summary>
        /// Starts from the end-user defaults in CryptoUtil for both usage lists and lets orders
        /// override either list.
        /// </summary>
        protected override CustomTemplateParameters GetDefaultTemplate()
        {
            return new CustomTemplateParameters()
            {
                KeyUsages = modelConverter.ToModel(CryptoUtil.EndUserCertificateDefaults.KeyUsage),
                AllowCustomKeyUsages = true,
                ExtendedKeyUsages = modelConverter.ToModel(CryptoUtil.EndUserCertificateDefaults.ExtendedKeyUsage),
                AllowCustomExtendedKeyUsages = true,
                TypeStrategy = NameTypeStrategies.UnlessNonNull
            };
        }

        /// <summary>
        /// With no template passed, the type strategy handed to Util.GenerateName is null.
        /// </summary>
        private Name generateName(CustomCertificateParameters certParams, CustomTemplateParameters templateParams = null)
        {
            return Util.GenerateName(certParams.SubjectName, templateParams?.TypeStrategy);
        }

    }
}
