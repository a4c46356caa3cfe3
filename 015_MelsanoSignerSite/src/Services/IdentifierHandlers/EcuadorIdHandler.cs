/*
 * Implements the identifier contract for Ecuadorian cédulas (alias CI), with the RUC as company
 * identifier, for certificates that carry PkiEcuador data. Neither identifier is normalized or
 * specially formatted, so both are stored and compared as given. IsValid checks length, a
 * two-digit prefix range and the third digit, then runs a mod-10 check. IsValidCompanyIdentifier
 * chooses one of three checksum schemes from the RUC's third digit.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Services.IdentifierHandlers
{
    public class EcuadorIdHandler : IIdentifierHandler
    {
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<GeneralConfig> generalConfig;

        public IdentifierTypes Type => IdentifierTypes.EcuadorId;

        public ErrorCodes MismatchErrorCode => ErrorCodes.ValidateIdentifierMismatchCi;

        public ErrorCodes CompanyMismatchErrorCode => ErrorCodes.ValidateCompanyIdentifierMismatchRuc;

        public ErrorCodes NotExpectedErrorCode => ErrorCodes.ValidateIdentifierWasNotExpectedCi;

        public ErrorCodes IdentifierAlreadyBeingUsedCode => ErrorCodes.IdentifierAlreadyBeingUsedCi;

        public string TimeZoneResource => "ecuador-time-zone";

        public string TimeZoneId => Formatter.EcuadorTimeZoneId;

        public string Name => "Cédula de Identidad";

        public string Alias => "CI";
        public string CompanyIdentifierName => "RUC";

        public EcuadorIdHandler(
            IOptions<AppGeneralConfig> appGeneralConfig,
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
            return value;
        }

        public string NormalizeCompanyIdentifier(string value)
        {
            return value;
        }

        public string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false)
        {
            // With DisableAutomaticTimeZones set, the configured default zone is used instead of
            // the Ecuador zone.
            var timeZoneId = appGeneralConfig.Value.DisableAutomaticTimeZones
                ? generalConfig.Value.DefaultTimeZone
                : TimeZoneId;

            return Formatter.FormatTime(date, timeZoneId, format, displayTimeZoneOffset: displayTimeZoneOffset);
        }

        public (string Code, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate)
        {
            return (Code: certificate.PkiEcuador?.Ruc, Name: certificate.PkiEcuador?.RazonSocial);
        }

        public bool CanHandleCertificate(PKCertificate certificate)
        {
            // Any certificate with a non-empty cédula is claimed; unlike the CPF handler, the
            // value is not validated first.
            return certificate.PkiEcuador != null &&
                !string.IsNullOrEmpty(certificate.PkiEcuador.CedulaDeIdentidad);
        }

        public string GetIdentifierFromPkCertificate(PKCertificate certificate)
        {
            return certificate.PkiEcuador?.CedulaDeIdentidad;
        }

        public bool IsValid(string value)
        {
            // Blank input counts as valid, so an absent identifier is not rejected here; the
            // provider also skips validation for empty values.
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }

            // Only a minimum length is enforced, so longer values go on to the checksum.
            if (value.Length < 10)
            {
                return false;
            }

            // The first two characters must parse to 1–24 or to 30. Because && binds tighter than
            // ||, 25–29 and anything above 30 fail: "30" passes and "25" fails.
            if (!int.TryParse(value.Substring(0, 2), out var firstDigits) || firstDigits < 1 || firstDigits > 24 && firstDigits != 30)
            {
                return false;
            }

            // Subtracting '0' maps the characters '0'–'6' to 0–6; any other character, letters
            // included, lands outside that range and is rejected.
            int thirdNumber = value[2] - '0';

            if (thirdNumber < 0 || thirdNumber > 6)
            {
                return false;
            }

            // The final check is delegated with a length argument of 10.
            return Validations.CheckMod10Number(value, 10);
        }

        /// <summary>
        /// Weights for the third-digit-6 branch, applied to the first nine digits.
        /// </summary>
        private readonly List<int> publicSectorCoefficients = new List<int> { 3, 2, 7, 6, 5, 4, 3, 2 };

        /// <summary>
        /// Weights for the third-digit-9 branch, applied to the first ten digits.
        /// </summary>
        private readonly List<int> legalPersonCoefficients = new List<int> { 4, 3, 2, 7, 6, 5, 4, 3, 2 };

        public bool IsValidCompanyIdentifier(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }

            List<int> digits;
            // The value must be exactly 13 digits; anything else, separators included, fails
            // before any digit is parsed.
            if (Regex.IsMatch(value, "^\\d{" + 13 + "}$"))
            {
                digits = value.Select(c => int.Parse(c.ToString())).ToList();
            }
            else
            {
                return false;
            }

            // Checked against the same prefix range as IsValid: 1–24 or 30.
            int firstDigits = int.Parse(value.Substring(0, 2));

            if (firstDigits < 1 || firstDigits > 24 && firstDigits != 30)
            {
                return false;
            }

            int thirdDigit = digits[2];

            // The third digit picks the scheme. Below 6 checks the last three digits plus a mod-10
            // check of the first ten characters. A 6 checks the last four digits plus mod-11 over
            // nine digits. A 9 checks the last three digits plus mod-11 over ten digits. A 7 or 8
            // falls through to false.
            if (thirdDigit < 6)
            {
                return validatePrincipalOrBranch(digits, 3)
                    &&
                    Validations.CheckMod10Number(value.Substring(0, 10), 10);
            }
            else if (thirdDigit == 6)
            {
                return validatePrincipalOrBranch(digits, 4) &&
                    Validations.CheckMod11Digits(digits.Take(9).ToList(), publicSectorCoefficients);
            }
            else if (thirdDigit == 9)
            {
                return validatePrincipalOrBranch(digits, 3) &&
                    Validations.CheckMod11Digits(digits.Take(10).ToList(), legalPersonCoefficients);
            }

            return false;
        }

        private bool validatePrincipalOrBranch(List<int> digits, int numOfDigits)
        {
            // Returns true unless the trailing numOfDigits digits are all zero. For example, a RUC
            // ending in "001" sums to 1 and passes, while one ending in "000" sums to 0 and fails.
            return digits.Skip(digits.Count - numOfDigits).Take(numOfDigits).Sum() != 0;
        }

        public string NormalizeIdentifier(string value)
        {
            // Because this is an identity normalization, AreEqualNormalized becomes an exact,
            // case-sensitive string comparison for this type.
            return value;
        }
    }
}
