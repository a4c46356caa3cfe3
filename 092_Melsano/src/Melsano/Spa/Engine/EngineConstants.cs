/*
 * Shared constants for the engine: the API error status code, a connection string name,
 * identifiers of the root agent, token and ticket lifetimes, size limits, and the string names
 * used for MIME types, header policy sets, page parameters, log properties and HTTP headers.
 */
namespace Melsano.Spa.Engine;

public static class EngineConstants
{
    /// <summary>
    /// The HTTP status code to return on a API error
    /// </summary>
    public const int ApiErrorStatusCode = 422;

    public const string ConnectionStringName = "DefaultConnection";

    /// <summary>
    /// The number to substract to the EventId before inserting it into the database.
    /// This is needed because EventId can be negative values after being casted to enum types
    /// in EF mappings, and can also hold values greater than the maximum of SQL Server's integer.
    /// </summary>
    internal const int EventIdOffset = 52_200;

    /// <summary>
    /// Standard five-field cron expression that fires every five minutes.
    /// </summary>
    [Obsolete("Use `IOptions<EngineJobScheduleConfig>.Value.SyncSubscriptions` instead")]
    public const string SyncSubscriptionsCronSchedule = "*/5 * * * *";
    public const int ApiKeySubLength = 16;

    /// <summary>
    /// The subscription specifier root, the root agent id and the root agent subject all hold the
    /// all-ones GUID; the subject is its string form.
    /// </summary>
    public static readonly System.Guid SubscriptionSpecifierRoot = new System.Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
    public static readonly System.Guid RootAgentId = new System.Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
    public const string RootAgentSubject = "ffffffff-ffff-ffff-ffff-ffffffffffff";

    public const string HangfireDashboardPath = "/hangfire";
    public const string HangfireAccessTicketCookie = "hangfire_ticket";
    public const string AccessTicketQueryParameter = "access_ticket";
    public static readonly TimeSpan AccessTicketDefaultValidityPeriod = TimeSpan.FromMinutes(60);
    /// <summary>
    /// Seconds in 365 days: 365 × 86,400 = 31,536,000, which fits in an int.
    /// </summary>
    public static readonly int SpaBundlesCacheDuration = (int)TimeSpan.FromDays(365).TotalSeconds;

    public const string ApplicationIdClaimType = "application_id";
    public const string ParentApplication = "Parent";

    /// <summary>
    /// Only the public key authentication window is short, at five minutes; app and root tokens are
    /// valid for an hour each.
    /// </summary>
    public static readonly TimeSpan PublicKeyAuthenticationValidity = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan ValidityForAppToken = TimeSpan.FromMinutes(60);
    public static readonly TimeSpan ValidityForRootToken = TimeSpan.FromMinutes(60);

    public static readonly int ValidityForApiKeysWithoutExpirationYears = 100;

    /// <summary>
    /// 100 × 1024 × 1024 = 104,857,600 bytes (100 MiB), computed at compile time and well within
    /// int range.
    /// </summary>
    public const int MaxFileSize = 100 * 1024 * 1024;
    public const int MaxShowingSubscriptions = 5;

    public static class MimeTypes
    {
        public const string Png = "image/png";
        public const string Pdf = "application/pdf";
        public const string Xml = "application/xml";

        public const string Javascript = "text/javascript";

        public const string Html = "text/html";
        /// <summary>
        /// Two types are listed, so callers test membership in the list rather than compare against
        /// a single string.
        /// </summary>
        public static readonly List<string> Csv = ["text/csv", "application/vnd.ms-excel"];
    }

    internal static class CacheProfiles
    {
        internal const string ThemeAssets = "ThemeAssets";
    }

    public static class LogEnrichmentProperties
    {
        public const string RemoteIp = "RemoteIp";
        public const string AgentId = "AgentId";
        public const string ApplicationKeyId = "ApplicationKeyId";
    }

    public static class SpaDefaultPageParameterNames
    {
        public const string CspNonce = "CSP_NONCE";
        public const string DeployUrl = "DEPLOY_URL";
        public const string Title = "TITLE";
        public const string FaviconUrl = "FAVICON_URL";
        public const string BodyClasses = "BODY_CLASSES";
        public const string ExtraHeadTags = "EXTRA_HEAD_TAGS";
    }

    public static class HeaderPolicySets
    {
        public const string FileResult = "FileResult";
        public const string DownloadResult = "DownloadResult";
        public const string HangfireDashboard = "HangfireDashboard";
        public const string SilentRefresh = "SilentRefresh";
        public const string SwaggerUI = "SwaggerUI";
        public const string Faro = "Faro";
    }

    public static class FrontendInlineSnippetHashes
    {
        /// <summary>
        /// Base64-encoded SHA-256 digests for CSP; the GoogleAnalytics value matches the literal
        /// passed to WithHash256 in AddGoogleAnalytics.
        /// </summary>
        public const string GoogleAnalytics = "3BQec/z+Tkls8dSzEO8nCVMvokF1p0nttOFUQG0W/ZY=";
        public const string SilentRefresh = "zfCaPiQt0PpDmbg8k/gwvylWR5P/qhMxHeYx0xq3DKw=";
    }

    public static class EventCounterProviders
    {
        public const string Runtime = "System.Runtime";
        public const string AspNetCoreHosting = "Microsoft.AspNetCore.Hosting";
    }

    public const int ChallengeNonceLength = 16;
    public const int ContentDigestLength = 32;
    public const string ContentTypeParameter = "contentType";
    public const string DisabledCaptchaResponse = "--";

    public static class HeaderNames
    {
        public const string SubscriptionId = "X-Subscription";
        public const string Authorization = "Authorization";
        public const string CaptchaTicket = "X-Captcha-Ticket";
    }

    public static class PostgresTypes
    {
        /// <summary>
        /// PostgreSQL's name for the timestamp type that stores no time zone, usable as a column
        /// type string.
        /// </summary>
        public const string TimestampWithoutTimeZone = "timestamp without time zone";
    }
}
