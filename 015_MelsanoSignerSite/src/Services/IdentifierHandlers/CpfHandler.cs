/*
 * Implements the identifier contract for CPF user identifiers, with CNPJ as the company
 * identifier, for certificates that carry Brazilian PKI data. Validation and formatting are handed
 * to the shared Validations and Formatter helpers. The two injected option sets decide whether
 * masking applies and which time zone dates are shown in.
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
    public class CpfHandler : IIdentifierHandler
    {
        /// <summary>
        /// Read through Value on each call; supplies MaskUserIdentifier and
        /// DisableAutomaticTimeZones.
        /// </summary>
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        /// <summary>
        /// Supplies DefaultTimeZone, which is used only when automatic time zones are disabled.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;

        public IdentifierTypes Type => IdentifierTypes.Cpf;

        public string Name => "CPF";

        public string Alias => "CPF";

        public string CompanyIdentifierName => "CNPJ";

        public string TimeZoneResource => "brasilia-time-zone";

        public string TimeZoneId => Formatter.BrasiliaTimeZoneId;

        public ErrorCodes MismatchErrorCode => ErrorCodes.ValidateIdentifierMismatch;

        public ErrorCodes CompanyMismatchErrorCode => ErrorCodes.ValidateCompanyIdentifierMismatch;

        public ErrorCodes NotExpectedErrorCode => ErrorCodes.ValidateIdentifierWasNotExpected;

        public ErrorCodes IdentifierAlreadyBeingUsedCode => ErrorCodes.IdentifierAlreadyBeingUsed;

        public CpfHandler(IOptions<AppGeneralConfig> appGeneralConfig,
                          IOptions<GeneralConfig> generalConfig)
        {
            this.appGeneralConfig = appGeneralConfig;
            this.generalConfig = generalConfig;
        }
        public string Format(string value, bool allowMasking = false)
        {
            // Masking happens only when the caller asks for it and MaskUserIdentifier is also on;
            // if either is false, the full formatted CPF is returned.
            return Formatter.Cpf(value, allowMasking && appGeneralConfig.Value.MaskUserIdentifier);
        }

        public string FormatCompanyIdentifier(string value)
        {
            return Formatter.Cnpj(value);
        }

        public string NormalizeCompanyIdentifier(string value)
        {
            return value.RemoveSpecialCharacters();
        }

        public string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false)
        {
            // With DisableAutomaticTimeZones set, every date is shown in the configured default
            // zone; otherwise it is shown in Brasília time from TimeZoneId.
            var timeZoneId = appGeneralConfig.Value.DisableAutomaticTimeZones
                ? generalConfig.Value.DefaultTimeZone
                : TimeZoneId;

            return Formatter.FormatTime(date, timeZoneId, format, displayTimeZoneOffset: displayTimeZoneOffset);
        }

        public (string Code, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate)
        {
            // The null-conditional makes both parts null when the certificate has no PkiBrazil
            // data.
            return (Code: certificate.PkiBrazil?.Cnpj, Name: certificate.PkiBrazil?.CompanyName);
        }

        public bool CanHandleCertificate(PKCertificate certificate)
        {
            // A certificate is claimed only if it carries a CPF that also passes IsValidCpf, so a
            // malformed CPF lets provider inference move on to later handlers or to the default
            // type.
            var value = certificate.PkiBrazil?.CPF;

            return !string.IsNullOrEmpty(value) &&
                Validations.IsValidCpf(value, true);
        }

        public string GetIdentifierFromPkCertificate(PKCertificate certificate)
        {
            return certificate.PkiBrazil?.CPF;
        }

        public bool IsValid(string value)
        {
            return Validations.IsValidCpf(value, true);
        }

        public bool IsValidCompanyIdentifier(string value)
        {
            return Validations.IsValidCnpj(value, true);
        }

        public string NormalizeIdentifier(string value)
        {
            // AreEqualNormalized and the provider's search matching compare this RemoveNonDigits
            // form, so a punctuated CPF and a bare CPF can match.
            return value.RemoveNonDigits();
        }
    }
}
