/*
 * Implements the identifier contract for Paraguayan passports read from a certificate's
 * PkiParaguay data, using the passport names and error codes for both the personal and the company
 * identifier. Validation accepts every value, so CanHandleCertificate depends only on a passport
 * being present. Identifiers are trimmed and lower-cased, which makes matching case-insensitive;
 * company identifiers go through RemoveNonDigits.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public class ParaguayPassportHandler : IIdentifierHandler
    {
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<GeneralConfig> generalConfig;


        public IdentifierTypes Type => IdentifierTypes.ParaguayPassport;

        public string Name => "Pasaporte";
        public string Alias => "Pasaporte";
        public string CompanyIdentifierName => "Pasaporte";
        public string TimeZoneResource => "paraguay-time-zone";
        public string TimeZoneId => Formatter.ParaguayTimeZoneId;
        public ErrorCodes MismatchErrorCode => ErrorCodes.ValidateIdentifierMismatchPassport;
        public ErrorCodes CompanyMismatchErrorCode => ErrorCodes.ValidateIdentifierMismatchPassport;
        public ErrorCodes NotExpectedErrorCode => ErrorCodes.ValidateIdentifierWasNotExpectedPassport;
        public ErrorCodes IdentifierAlreadyBeingUsedCode => ErrorCodes.IdentifierAlreadyBeingUsedPassport;

        public ParaguayPassportHandler(IOptions<AppGeneralConfig> appGeneralConfig,
                                       IOptions<GeneralConfig> generalConfig)
        {
            this.appGeneralConfig = appGeneralConfig;
            this.generalConfig = generalConfig;
        }

        public string Format(string value, bool allowMasking = false)
        {
            // Masking applies only when the caller requests it and MaskUserIdentifier is enabled.
            return Formatter.GenericFormatter(value, allowMasking && appGeneralConfig.Value.MaskUserIdentifier);
        }
        public string FormatCompanyIdentifier(string value)
        {
            // The Company identifier is equal to identifier 
            return value;
        }

        public string NormalizeCompanyIdentifier(string value)
        {
            // Uses RemoveNonDigits, unlike the trim and lower-casing in NormalizeIdentifier.
            return value.RemoveNonDigits();
        }

        public string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false)
        {
            // With DisableAutomaticTimeZones set, the configured default zone replaces the
            // Paraguay zone.
            var timeZoneId = appGeneralConfig.Value.DisableAutomaticTimeZones
                ? generalConfig.Value.DefaultTimeZone
                : TimeZoneId;

            return Formatter.FormatTime(date, timeZoneId, format, displayTimeZoneOffset: displayTimeZoneOffset);
        }

        public (string Code, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate)
        {
            // The company code comes from the RUC field and the name from the subject display
            // name, the same as in ParaguayIdHandler.
            return (Code: certificate.PkiParaguay?.RUC, Name: certificate.SubjectDisplayName);
        }

        public bool CanHandleCertificate(PKCertificate certificate)
        {
            var value = certificate.PkiParaguay?.Pasaporte;

            // The passport value is checked with the passport validator before the certificate is
            // claimed.
            return !string.IsNullOrEmpty(value) &&
                IsValid(value);
        }

        public string GetIdentifierFromPkCertificate(PKCertificate certificate)
        {
            return certificate.PkiParaguay?.Pasaporte;
        }

        public bool IsValid(string value)
        {
            // Every value is accepted, including null and empty.
            return true;
        }

        public bool IsValidCompanyIdentifier(string value)
        {
            // Every value is accepted, including null and empty.
            return true;
        }

        public string NormalizeIdentifier(string value)
        {
            // Null or empty input is returned as is. Otherwise " AB123 " becomes "ab123", so
            // "AB123" and "ab123" compare equal in AreEqualNormalized.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Trim().ToLowerInvariant();
        }
    }
}
