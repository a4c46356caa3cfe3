/*
 * Settings object serialized with Newtonsoft.Json, grouping OIDC, upload, subscription, label,
 * Faro, captcha, theme and parent integration options. The file size limit is stored as a long
 * under the JSON name maxFileSize. The int MaxFileSize view is left out of the JSON and reads and
 * writes that same long.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.Spa.Api.Configuration
{
    public class ClientConfig
    {
        public ClientOidcConfig Oidc { get; set; }
        public bool RootAuthenticationEnabled { get; set; }
        public bool PublicUploadEnabled { get; set; }
        public string SubscriptionHeader { get; set; }
        public Guid SubscriptionRoot { get; set; }
        public Guid SubscriptionNoFilter { get; set; }
        public bool EmailEnabled { get; set; }
        public string SiteName { get; set; }
        public WebPkiConfig WebPki { get; set; }

        [JsonIgnore]
        public int MaxFileSize
        {
            // Values above int.MaxValue are clamped rather than cast, so 3221225472 reads back as
            // 2147483647 instead of wrapping to a negative number.
            get => MaxFileSizeLong <= int.MaxValue ? (int)MaxFileSizeLong : int.MaxValue;
            set => MaxFileSizeLong = value;
        }

        [JsonProperty("maxFileSize")]
        public long MaxFileSizeLong { get; set; } = 1 * 1024 * 1024 * 100; // 100MB
        public int MaxShowingSubscriptions { get; set; } = 5; 
        public ClientLabelsConfig Labels { get; set; }
        public bool HasParentIntegration { get; set; }
        public string ParentName { get; set; }
        public string ParentUrl { get; set; }
        public string AppInsightsConnectionString { get; set; }
        public string GoogleAnalyticsTrackingId { get; set; }
        public string Theme { get; set; }
        public int SegmentedUploadThreshold { get; set; }
        public int UploadSegmentLength { get; set; }
        public CaptchaConfigModel Captcha { get; set; }
        public int MaxFilenameSize { get; set; }
        public string CdnUrl { get; set; }
        public ClientFaroConfig Faro { get; set; }
        public UserDiscoveryPolicies UserDiscoveryPolicy { get; set; } 
    }
}
