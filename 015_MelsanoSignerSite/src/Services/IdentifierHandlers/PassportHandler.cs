/*
 * Implements the identifier contract for passports without a country-specific certificate field. A
 * value must be at least six letters or digits, dates always use the configured default time zone,
 * and the handler never claims a certificate during inference. When handed a certificate, it reads
 * a passport from the Paraguayan or Ecuadorian fields. TrustCertificateWhenIdentifierAbsent is
 * true for this type.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public class PassportHandler : IIdentifierHandler
    {
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Compiled once and shared. After trimming, it requires six or more ASCII letters or
        /// digits with no spaces or symbols: "AB1234" matches and "AB-123" does not.
        /// </summary>
        private static readonly Regex PassportRegex = new Regex("^[A-Za-z0-9]{6,}$", RegexOptions.Compiled);

        public IdentifierTypes Type => IdentifierTypes.Passport;

        public string Name => "Passport";
        public string Alias => "Passport";
        public string CompanyIdentifierName => "Passport";
        /// <summary>
        /// Has no type-specific time zone, and FormatDate does not read TimeZoneId.
        /// </summary>
        public string TimeZoneResource => null;
        public string TimeZoneId => null;
        public ErrorCodes MismatchErrorCode => ErrorCodes.ValidateIdentifierMismatchPassport;
        public ErrorCodes CompanyMismatchErrorCode => ErrorCodes.ValidateIdentifierMismatchPassport;
        public ErrorCodes NotExpectedErrorCode => ErrorCodes.ValidateIdentifierWasNotExpectedPassport;
        public ErrorCodes IdentifierAlreadyBeingUsedCode => ErrorCodes.IdentifierAlreadyBeingUsedPassport;

        public PassportHandler(IOptions<AppGeneralConfig> appGeneralConfig,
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
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Trim();
        }

        public string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false)
        {
            // Unlike the other handlers, this does not consult DisableAutomaticTimeZones.
            var timeZoneId = generalConfig.Value.DefaultTimeZone;
            return Formatter.FormatTime(date, timeZoneId, format, displayTimeZoneOffset: displayTimeZoneOffset);
        }

        public (string Code, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate)
        {
            // Both parts are always null.
            return (Code: null, Name: null);
        }

        public bool CanHandleCertificate(PKCertificate certificate)
        {
            // Never claims a certificate, so inference returns this type only when it is the
            // configured default.
            return false;
        }

        public string GetIdentifierFromPkCertificate(PKCertificate certificate)
        {
            // The Paraguayan value wins, and ?? falls back to the Ecuadorian one only when it is
            // null, not when it is empty.
            var passport = certificate?.PkiParaguay?.Pasaporte
                ?? certificate?.PkiEcuador?.Pasaporte;

            // A blank result becomes null; otherwise the value is trimmed, matching
            // NormalizeIdentifier.
            return string.IsNullOrWhiteSpace(passport) ? null : passport.Trim();
        }

        /// <summary>
        /// Overrides the interface default of false.
        /// </summary>
        public bool TrustCertificateWhenIdentifierAbsent => true;

        public bool IsValid(string value)
        {
            return IsValidPassport(value);
        }

        public bool IsValidCompanyIdentifier(string value)
        {
            return IsValidPassport(value);
        }

        private static bool IsValidPassport(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // Blank input counts as valid for both personal and company identifiers.
                return true;
            }

            return PassportRegex.IsMatch(value.Trim());
        }

        public string NormalizeIdentifier(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Trims but keeps case, unlike ParaguayPassportHandler, so "AB123" and "ab123" are
            // different identifiers here.
            return value.Trim();
        }
    }
}
