/*
 * Turns raw AppGeneralConfig settings into values callers can use directly: a capped retention
 * span for failed jobs, string lists parsed from comma-separated settings, a switch for welcome
 * messages, and absolute URIs for the validation and public batch pages. The validation URI
 * overloads chain from GeneralConfig to a string to a Uri, so every caller goes through the same
 * page choice.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using System.Linq;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Configuration {
    public static class AppGeneralConfigExtensions {
        
        public const int DefaultFailedJobsRetentionDays = 90;
        public const int MaxFailedJobsRetentionDays = 3650;

        public static TimeSpan? GetFailedJobsRetention(this AppGeneralConfig config) {
            return GetFailedJobsRetention(config.FailedJobsRetentionDays);
        }

        /// <summary>
        /// Positive values are capped at MaxFailedJobsRetentionDays, so 30 gives 30 days and 5000
        /// gives 3650 days. Zero or a negative value returns null.
        /// </summary>
        public static TimeSpan? GetFailedJobsRetention(int configuredDays) {
            if (configuredDays > 0) {
                return TimeSpan.FromDays(
                    Math.Min(configuredDays, MaxFailedJobsRetentionDays));
            }

            return null;
        }

        /// <summary>
        /// Empty entries are dropped, so "a,,b" yields two items. Entries are not trimmed, so a
        /// space after a comma stays in the next item. A null or empty setting returns null, not an
        /// empty list.
        /// </summary>
        public static List<string> DocumentAcceptedTypes(this AppGeneralConfig config) {
            if (!String.IsNullOrEmpty(config.DocumentAcceptedMimeTypes)) {
                return config.DocumentAcceptedMimeTypes.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return null; //no restrictions
        }

        /// <summary>
        /// Only a negative interval turns the message off; the default of 0 still counts as
        /// sending.
        /// </summary>
        public static bool ShouldSendParticipantWelcomeMessage(this AppGeneralConfig config) {
            return config.ParticipantWelcomeMessageIntervalInMinutes >= 0;
        }

        /// <summary>
        /// Parses the same way as DocumentAcceptedTypes, so the default blacklist yields four
        /// names.
        /// </summary>
        public static List<string> ForbiddenVirtualCameras(this AppGeneralConfig config) {
            if (!String.IsNullOrEmpty(config.VirtualCameraBlacklist)) {
                return config.VirtualCameraBlacklist.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return null; //no restrictions
        }

        public static Uri GetDocumentValidationUri(this AppGeneralConfig config, GeneralConfig generalConfig) {
            return GetDocumentValidationUri(config, generalConfig.SiteUrl);
        }

        /// <summary>
        /// new Uri throws here if siteUrl is not an absolute URI.
        /// </summary>
        public static Uri GetDocumentValidationUri(this AppGeneralConfig config, string siteUrl) {
            return GetDocumentValidationUri(config, new Uri(siteUrl));
        }

        /// <summary>
        /// Both paths start with "/", so they replace any path already on siteUri: a site at /app/
        /// still resolves to /validate at the host root.
        /// </summary>
        public static Uri GetDocumentValidationUri(this AppGeneralConfig config, Uri siteUri) {
            if (!config.EnableDocumentValidationInThePublicArea) {
                return new Uri(siteUri, "/private/document/validate");
            }
            else {
                return new Uri(siteUri, "/validate");
            }
        }

        public static Uri GetPublicBatchSignUri(this AppGeneralConfig config, Uri siteUri) {
            return new Uri(siteUri, "/public/batch");
        }
    }
}
