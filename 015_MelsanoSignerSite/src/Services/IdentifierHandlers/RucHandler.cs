/*
 * Supplies Paraguay's RUC rules to code that works through IIdentifierHandler. These cover display
 * names, error codes and the Paraguay time zone, plus formatting and masking, digit-only
 * normalization and validation through Validations.IsValidRuc. The RUC is read from a
 * certificate's PkiParaguay data. Personal and company identifiers use the same RUC rules and the
 * same mismatch code.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using System;

namespace Melsano.Signer.Site.Services.IdentifierHandlers;

/// <summary>
/// Identifier handler for Paraguay RUC (Registro Único del Contribuyente).
/// </summary>
public class RucHandler : IIdentifierHandler
{
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<GeneralConfig> generalConfig;

    public IdentifierTypes Type => IdentifierTypes.Ruc;
    public string Name => "RUC";
    public string Alias => "RUC";
    public string CompanyIdentifierName => "RUC";
    public string TimeZoneResource => "paraguay-time-zone";
    public string TimeZoneId => Formatter.ParaguayTimeZoneId;
    public ErrorCodes MismatchErrorCode => ErrorCodes.RucMismatch;
    public ErrorCodes CompanyMismatchErrorCode => ErrorCodes.RucMismatch;
    public ErrorCodes NotExpectedErrorCode => ErrorCodes.IdentifierNotExpected;
    public ErrorCodes IdentifierAlreadyBeingUsedCode => ErrorCodes.IdentifierAlreadyBeingUsed;

    public RucHandler(IOptions<AppGeneralConfig> appGeneralConfig, IOptions<GeneralConfig> generalConfig)
    {
        this.appGeneralConfig = appGeneralConfig;
        this.generalConfig = generalConfig;
    }

    public string Format(string value, bool allowMasking = false)
    {
        // Masking happens only when the caller allows it and MaskUserIdentifier is on.
        return Formatter.Ruc(value, allowMasking && appGeneralConfig.Value.MaskUserIdentifier);
    }

    public string FormatCompanyIdentifier(string value)
    {
        // Company identifiers are formatted without masking.
        return Formatter.Ruc(value);
    }

    public string NormalizeCompanyIdentifier(string value)
    {
        return value.RemoveNonDigits();
    }

    public string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false)
    {
        // With automatic time zones disabled, the configured default zone replaces Paraguay's.
        var timeZoneId = appGeneralConfig.Value.DisableAutomaticTimeZones ? generalConfig.Value.DefaultTimeZone : TimeZoneId;
        return Formatter.FormatTime(date, timeZoneId, format, displayTimeZoneOffset);
    }

    public (string Code, string Name) GetCompanyInfoFromPkCertificate(PKCertificate certificate)
    {
        // Code is null when the certificate carries no Paraguay data, and the name is the
        // subject's display name.
        var identifier = certificate.PkiParaguay?.RUC;
        var fantasyName = certificate.SubjectDisplayName;
        return (identifier, fantasyName);
    }

    public bool CanHandleCertificate(PKCertificate certificate)
    {
        var ruc = certificate.PkiParaguay?.RUC;
        // A missing or empty RUC returns false before the validator is called.
        return !string.IsNullOrEmpty(ruc) && Validations.IsValidRuc(ruc);
    }

    public string GetIdentifierFromPkCertificate(PKCertificate certificate)
    {
        return certificate.PkiParaguay?.RUC;
    }

    public bool IsValid(string value)
    {
        return Validations.IsValidRuc(value);
    }

    public bool IsValidCompanyIdentifier(string value)
    {
        return Validations.IsValidRuc(value);
    }

    public string NormalizeIdentifier(string value)
    {
        // Uses the same RemoveNonDigits step as NormalizeCompanyIdentifier, so both kinds of
        // identifier normalize alike.
        return value.RemoveNonDigits();
    }
}
