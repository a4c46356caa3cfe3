namespace Melsano.Signer.Site.Configuration;

using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Extension methods for the class <see cref="AppGeneralConfig"/>.
/// </summary>
public static class AppGeneralConfigExtensions
{
    /// <summary>
    /// This is also the default of AppGeneralConfig.FailedJobsRetentionDays, so changing it changes
    /// the default cleanup cutoff.
    /// </summary>
    public const int DefaultFailedJobsRetentionDays = 90;
    /// <summary>
    /// Upper bound in days (ten years at 365 days each); larger configured values are clamped, so
    /// 5000 becomes 3650.
    /// </summary>
    public const int MaxFailedJobsRetentionDays = 3650;

    /// <summary>
    /// Converts the configured failed-history retention to a cutoff interval.
    /// Positive values are capped at ten years. Zero or negative disables cleanup.
    /// </summary>
    public static System.TimeSpan? GetFailedJobsRetention(this AppGeneralConfig config)
        => GetFailedJobsRetention(config.FailedJobsRetentionDays);

    /// <summary>
    /// For example, 30 gives 30 days, while 0 or -1 gives null, which means no cutoff.
    /// </summary>
    public static System.TimeSpan? GetFailedJobsRetention(int configuredDays)
        => configuredDays > 0
            ? System.TimeSpan.FromDays(System.Math.Min(configuredDays, MaxFailedJobsRetentionDays))
            : null;

    /// <summary>
    /// Converts the comma separated document file type (MIME type) list to a list.
    /// </summary>
    /// <returns>Returns a list of the document file types, or null if there's no valid mime type.</returns>
    public static List<string> DocumentAcceptedTypes(this AppGeneralConfig config)
    {
        if(!string.IsNullOrEmpty(config.DocumentAcceptedMimeTypes))
        {
            // Entries are trimmed and empty ones dropped, so "application/pdf, ,image/png" yields
            // two types. A value made only of commas yields an empty list rather than null.
            return [.. config.DocumentAcceptedMimeTypes.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)];
        }
        return null;
    }

    /// <summary>
    /// Converts the comma separated attachment file type (MIME type) list to a list.
    /// </summary>
    /// <returns>Returns a list of the attachment file types, or the document file types if none are set.</returns>
    public static List<string> AttachmentAcceptedTypes(this AppGeneralConfig config)
    {
        if(!string.IsNullOrEmpty(config.AttachmentAcceptedMimeTypes))
        {
            return [.. config.AttachmentAcceptedMimeTypes.Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)];
        }
        // Falls back to the document list, so the result is null when neither setting is set.
        return config.DocumentAcceptedTypes();
    }

    /// <summary>
    /// Returns whether the welcome email should be sent to the participants.
    /// </summary>
    public static bool ShouldSendParticipantWelcomeMessage(this AppGeneralConfig config)
        => config.ParticipantWelcomeMessageIntervalInMinutes >= 0;

    /// <summary>
    /// Returns a list of the forbidden virtual cameras, or null if none are set.
    /// </summary>
    public static List<string> ForbiddenVirtualCameras(this AppGeneralConfig config)
    {
        if(!string.IsNullOrEmpty(config.VirtualCameraBlacklist))
        {
            // Unlike the MIME lists, entries here are not trimmed, so "ManyCam, OBS" keeps the
            // leading space in " OBS".
            return [.. config.VirtualCameraBlacklist.Split(',', System.StringSplitOptions.RemoveEmptyEntries)];
        }
        return null;
    }

    /// <summary>
    /// Returns the document validation URI.
    /// </summary>
    public static System.Uri GetDocumentValidationUri(this AppGeneralConfig config, Spa.Engine.Configuration.GeneralConfig generalConfig)
        => config.GetDocumentValidationUri(generalConfig.SiteUrl);

    /// <summary>
    /// Returns the document validation URI.
    /// </summary>
    public static System.Uri GetDocumentValidationUri(this AppGeneralConfig config, string siteUrl)
        => config.GetDocumentValidationUri(new System.Uri(siteUrl));

    /// <summary>
    /// Returns the document validation URI.
    /// </summary>
    public static System.Uri GetDocumentValidationUri(this AppGeneralConfig config, System.Uri siteUri)
    {
        if(!config.EnableDocumentValidationInThePublicArea)
        {
            return new(siteUri, "/private/document/validate");
        }
        return new(siteUri, "/validate");
    }

    /// <summary>
    /// Returns the public batch sign URI.
    /// </summary>
    public static System.Uri GetPublicBatchSignUri(this AppGeneralConfig config, System.Uri siteUri)
        => new(siteUri, "/public/batch");

    /// <summary>
    /// Returns a list of the certificate types.
    /// </summary>
    public static List<CertificateTypes> GetValidCertificateTypeOptions(this AppGeneralConfig config)
	{
        // Undefined enum values, such as numbers bound from configuration that match no member,
        // are dropped before the count check.
        var validOptions = config.CertificateTypeOptions?.Where(v => System.Enum.IsDefined(typeof(CertificateTypes), v)).ToList();
        if(validOptions?.Count > 0)
		{
			return validOptions;
		}
		// Used when the options are null, empty or hold no defined value.
		return [ CertificateTypes.A1, CertificateTypes.A3, CertificateTypes.A4 ];
    }
}
