/*
 * Client settings models for match levels, date and time, file validation, general defaults, PDF
 * marking, themes, permissions, timestamps, transaction limits and webhooks. SettingsStateModel<T>
 * pairs a current value with a default, and DateTimeSettingsStateModel adds the selectable time
 * zones and cultures. Theme state uses its own string-based shape with the theme list and logo
 * flags. The only logic is GetMatchLevel.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Settings;

public class MatchLevelSetting
{
    public int? Value { get; set; }
    public int? MinValue { get; set; }
    public int? MaxValue { get; set; }
}

public static class MatchLevelSettingExtensions
{
    /// <summary>
    /// Returns Value alone. MinValue and MaxValue are not applied, so a Value of 90 with a MaxValue
    /// of 80 still returns 90. A null setting or a null Value both give null.
    /// </summary>
    public static int? GetMatchLevel(this MatchLevelSetting setting)
    {
        return setting?.Value;
    }
}

public class CultureSummary
{
    public string? Id { get; set; }
    public string? DisplayName { get; set; }
}

public class DateTimeSettingsModel
{
    public DateTimeFormats? Format { get; set; }
    public TimeZoneSummary? TimeZone { get; set; }
    public CultureSummary? Culture { get; set; }
    public bool? UseRequestCulture { get; set; }
}

public class DateTimeSettingsStateModel : SettingsStateModel<DateTimeSettingsModel>
{
    public List<TimeZoneSummary>? TimeZones { get; set; }
    public List<CultureSummary>? Cultures { get; set; }
}

/// <summary>
/// Same auth type, URL, secret and enabled fields as WebhookSettingsModel, plus AcceptOnError.
/// </summary>
public class FileValidationSettingsModel
{
    public WebhookAuthenticationTypes AuthType { get; set; }
    public string? Url { get; set; }
    public string? Secret { get; set; }
    public bool AcceptOnError { get; set; }
    public bool Enabled { get; set; }
}

public class GeneralSettingsModel
{
    /// <summary>
    /// Written with the full namespace name; SecurityContexts is not in this file's using list.
    /// </summary>
    public Melsano.TelreTo.Site.ClientAppApi.SecurityContexts.SecurityContextSummary? DefaultSecurityContext { get; set; }
    public bool? IgnoreRevocationStatusUnknownByDefault { get; set; }
    public int? MinDaysToExtendArchivalSignature { get; set; }
}

public class PdfSettingsModel
{
    public Melsano.TelreTo.Site.Classes.PdfMarkingPolicies? MarkingPolicy { get; set; }
    public string? WatermarkBackgroundColor { get; set; }
    public double? WatermarkBackgroundOpacity { get; set; }
    public double? WhiteOverlayOpacity { get; set; }
    public double? QRCodeSize { get; set; }
    public double? QRCodeMargin { get; set; }

    public double? LeftMargin { get; set; }
    public double? RightMargin { get; set; }
    public double? TopMargin { get; set; }
    public double? BottomMargin { get; set; }

    public FileModel? WatermarkImage { get; set; }
}

/// <summary>
/// Holds two values of T, Current and Default, both nullable. A settings screen can read what is
/// set and what applies when nothing is set.
/// </summary>
public class SettingsStateModel<T>
{
    public T? Current { get; set; }
    public T? Default { get; set; }
}

public class SubscriptionPermissionSettingsModel
{
    public bool? CanPerformBioSessions { get; set; }
    public bool? CanUseVideoIdentifications { get; set; }
    public bool? BioIdentificationsEnabled { get; set; }
}

public class ThemeModel
{
    public string? Name { get; set; }
    public string? Primary { get; set; }
    public string? Accent { get; set; }
}

public class ThemeSettingsModel
{
    /// <summary>
    /// New logos arrive as uploads; a null upload leaves that logo out of the request.
    /// </summary>
    public UploadModel? NewLightLogo { get; set; }
    public UploadModel? NewDarkLogo { get; set; }
    public string? Theme { get; set; }
}

/// <summary>
/// Not built on SettingsStateModel&lt;T&gt;. Current and Default are theme-name strings, and
/// HasLightLogo and HasDarkLogo report whether each logo exists.
/// </summary>
public class ThemeSettingsStateModel
{
    public string? Current { get; set; }
    public string? Default { get; set; }
    public List<ThemeModel>? Themes { get; set; }
    public int AssetsVersion { get; set; }
    public bool HasLightLogo { get; set; }
    public bool HasDarkLogo { get; set; }
}

public class TimestampPermissionSettingsModel
{
    public List<string>? RestrictedTimestampTiersAllowed { get; set; }
}

public class TimeZoneSummary
{
    public string? Id { get; set; }
    public string? DisplayName { get; set; }
}

public class TransactionLimitsSettingsModel
{
    /// <summary>
    /// Keyed by transaction type, so each type has at most one limit; a null dictionary carries no
    /// limits at all.
    /// </summary>
    public Dictionary<TransactionTypesV2, int>? TransactionLimits { get; set; }
}

public class WebhookSettingsModel
{
    public WebhookAuthenticationTypes AuthType { get; set; }
    public string? Url { get; set; }
    public string? Secret { get; set; }
    public bool Enabled { get; set; }
}
