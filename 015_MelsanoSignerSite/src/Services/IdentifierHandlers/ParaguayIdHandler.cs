/*
 * Implements the identifier contract for Paraguayan cédulas (alias CI), with the RUC as company
 * identifier, reading both from a certificate's PkiParaguay data; it shares its CI error codes
 * with the Ecuadorian handler. Personal identifiers are checked only for length and characters and
 * are kept as given. Company identifiers must pass a weighted mod-11 check digit and are
 * normalized by dropping the hyphen before it.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public class ParaguayIdHandler : IIdentifierHandler
    {
        /// <summary>
        /// NormalizeCompanyIdentifier removes this from RUC values.
        /// </summary>
        private const string CompanyIdentifierDigitSeparator = "-";
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<GeneralConfig> generalConfig;

        public IdentifierTypes Type => IdentifierTypes.ParaguayId;

        public ErrorCodes MismatchErrorCode => ErrorCodes.ValidateIdentifierMismatchCi;

        public ErrorCodes CompanyMismatchErrorCode => ErrorCodes.ValidateCompanyIdentifierMismatchRuc;

        public ErrorCodes NotExpectedErrorCode => ErrorCodes.ValidateIdentifierWasNotExpectedCi;

        public ErrorCodes IdentifierAlreadyBeingUsedCode => ErrorCodes.IdentifierAlreadyBeingUsedCi;

        public string TimeZoneResource => "paraguay-time-zone";

        public string TimeZoneId => Formatter.ParaguayTimeZoneId;

        public string Name => "Cédula de Identidad";
        public string Alias => "CI";
        public string CompanyIdentifierName => "RUC";

        public ParaguayIdHandler(IOptions<AppGeneralConfig> appGeneralConfig,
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
            return Formatter.Ruc(value, false);
        }

        public string NormalizeIdentifier(string value)
        {
            // Because this is an identity normalization, CI comparisons are exact and
            // case-sensitive.
            return value;
        }

        public string NormalizeCompanyIdentifier(string value)
        {
            // Null or empty input is returned as is, since calling Replace on null would throw.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value.Replace(CompanyIdentifierDigitSeparator, string.Empty);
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
            // The company name is the certificate's subject display name rather than a Paraguayan
            // PKI field.
            return (Code: certificate.PkiParaguay?.RUC, Name: certificate.SubjectDisplayName);
        }

        public bool CanHandleCertificate(PKCertificate certificate)
        {
            var value = certificate.PkiParaguay?.CI;

            // Only a CI that passes IsValid is claimed, so an over-long or non-alphanumeric CI is
            // left to later handlers or to the default type.
            return !string.IsNullOrEmpty(value) &&
                IsValid(value);
        }

        public string GetIdentifierFromPkCertificate(PKCertificate certificate)
        {
            return certificate.PkiParaguay?.CI;
        }

        public bool IsValid(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // Blank input counts as valid.
                return true;
            }

            // At most 11 characters are allowed, and each must be an ASCII letter, a digit, ñ or
            // Ñ: "1234567" passes and "123-456" fails on the hyphen.
            if (value.Length > 11)
            {
                return false;
            }

            var matchAlphaNum = Regex.Match(value, "^([0-9a-zA-ZñÑ]*)$");

            return matchAlphaNum.Success;
        }

        public bool IsValidCompanyIdentifier(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }

            // Expects six to eight digits, an optional letter, then a final check digit; the
            // checksum ignores the letter.
            var match = Regex.Match(value, "^(\\d{6,8})([A-Za-z]?)(\\d)$");

            if (!match.Success)
            {
                return false;
            }

            var digits = $"{match.Groups[1]}{match.Groups[3]}".Select(c => int.Parse(c.ToString())).ToList();

            var sum = 0;

            // Weights fall from the digit count down to 1, so the check digit has weight 1. For
            // example, "8000018" gives 8×7 + 1×2 + 8×1 = 66, which is divisible by 11, so it is
            // valid.
            for (var i = 0; i < digits.Count; i++)
            {
                sum += digits[i] * (digits.Count - i);
            }

            // A check digit of 0 also passes when adding 10 makes the sum divisible. For example,
            // "1010000" gives 1×7 + 1×5 = 12, and 12 + 10 = 22.
            var isValid = (sum % 11 == 0) || (digits[digits.Count - 1] == 0 && (sum + 10) % 11 == 0);

            return isValid;
        }
    }
}
