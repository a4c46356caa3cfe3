using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using QRCoder;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Configuration;

namespace Melsano.Amplia.Site.Classes;

public static class Constants
{
	/// <summary>
	/// Measured from today, so leap days in the span are counted; the result can differ by a day
	/// depending on the current date.
	/// </summary>
	private static TimeSpan getTimeSpanFromYears(int years)
	{
		var now = DateTime.Today;
		return now.AddYears(years) - now;
	}

	/// <summary>
	/// HTTP 422 is the status sent for business errors that API consumers are expected to handle.
	/// </summary>
	public const int ApiErrorStatusCode = 422;

	public const string ConfigSectionKeyStores = "KeyStores";
	public const string ConfigSectionSms = "SMS";

	public const string ProductName = "Melsano Amplia";

	/// <summary>
	/// Gets or sets the connection string name.
	/// </summary>
	public const string ConnectionStringName = "DefaultConnection";

	/// <summary>
	/// The event ID offset, used to differentiate Certificate Services events from AuditProvider events.
	/// </summary>
	public const int EventIdOffset = 7200 * 8;

	public const string BirthDateFormat = "yyyy-MM-dd";
	public const string CrlMimeType = "application/pkix-crl";
	public const string CrlFileExtension = ".crl";
	public const string OcspRequestMimeType = "application/ocsp-request";
	public const string OcspResponseMimeType = "application/ocsp-response";
	public const string PublicKeyCertMimeType = "application/pkix-cert";
	public const string PublicKeyCertFileExtension = ".cer";
	public const string CertsOnlyCmsMimeType = "application/pkcs7-mime";
	public const string CertsOnlyCmsFileExtension = ".p7b";
	public const string AttributeCertMimeType = "application/pkix-attr-cert";
	public const string AttributeCertFileExtension = ".ac";
	public const string PlainTextMimeType = "text/plain";
	public const string PngMimeType = "image/png";
	public const string ZipMimeType = "application/zip";
	public const string PdfMimeType = "application/pdf";
	public const string JsonMimeType = "application/json";

	/// <summary>
	/// Number of characters from beginning of the total ApiKey string that are the begin of the SHA-256 hash of the secret.
	/// </summary>
	/// <remarks>
	/// The first 16 characters of the ApiKey are the beginning of the hex string of the SHA-256 of the secret, and should be taken in account by client API libraries.
	/// </remarks>
	public const int ApiKeySubLength = 16;

	public static readonly TimeSpan DefaultCertificateValidity = TimeSpan.FromDays(365 * 3);
	/// <summary>
	/// Evaluated once at type initialization, so the span reflects the date the process started.
	/// </summary>
	public static readonly TimeSpan ValidityForApiKeysWithoutExpiration = getTimeSpanFromYears(100);
	/// <summary>
	/// All bits set, which keeps it apart from any generated subscription id and from Guid.Empty.
	/// </summary>
	public static readonly Guid SubscriptionSpecifierRoot = Guid.Parse("ffffffff-ffff-ffff-ffff-ffffffffffff");

	public const int OrderSecretBinaryLength = 16; // 128 bit

	public static readonly Encoding WebhookResponseEncoding = Encoding.UTF8;
	public const int AliasMaxLength = 200;
	public const int OrderNumberMaxLength = 50;

	/// <summary>
	/// Zero-pads the CRL number to six digits; numbers above 999999 just get longer names.
	/// </summary>
	public const string CrlBlobNameNumberFormat = "D6"; // example: CRL_000001.crl, CRL_000002.crl, CRL_000070.crl

	public static readonly TimeSpan DefaultIntermediateCACrlIssuePeriod = TimeSpan.FromMinutes(30);
	/// <summary>
	/// Validity is twice the issue period, so one missed issuance still leaves a CRL in force.
	/// </summary>
	public static readonly TimeSpan DefaultIntermediateCACrlIssueValidity = TimeSpan.FromMinutes(60);
	public static readonly TimeSpan DefaultRootCACrlIssuePeriod = TimeSpan.FromHours(12);
	/// <summary>
	/// Same rule as intermediates: 24 h validity against a 12 h period.
	/// </summary>
	public static readonly TimeSpan DefaultRootCACrlIssueValidity = TimeSpan.FromHours(24);

	public static readonly TimeSpan DefaultRootCAValidity = getTimeSpanFromYears(30);

	public const string HangfireDashboardPath = "/hangfire";
	public const string HangfireAccessTicketCookie = "hangfire_ticket";
	public const string AccessTicketQueryParameter = "access_ticket";

	/// <summary>
	/// One year in seconds (31536000), in the int form cache headers take.
	/// </summary>
	public static readonly int SpaBundlesCacheDuration = (int)TimeSpan.FromDays(365).TotalSeconds;

	/// <summary>
	/// The ASN.1 PrintableString alphabet; it also matches an empty string.
	/// </summary>
	public static readonly Regex PrintableStringRegex = new Regex("^[A-Za-z0-9 '()+\\-.:=?/,]*$");

	public const int SuggestedDefaultKeySize = 2048;

	// The formats CertificateFormatterProvider formats (PkiBrazil to PkiCaboVerde).
	public static readonly List<CertificateFormats> DefaultCertificateFormats = Enum.GetValues<CertificateFormats>()
		.Where(f => f >= CertificateFormats.PkiBrazil && f <= CertificateFormats.PkiCaboVerde).Distinct().ToList();

	public static readonly int[] SupportedAesKeyLengths = { 128, 192, 256 };

	public const QRCodeGenerator.ECCLevel IssueCertificateQRCodeECCLevel = QRCodeGenerator.ECCLevel.M;
	public const string IssueCertificateQRCodeRoute = "ic/1/{0}";
	public const string IssueCertificateLinkRoute = "issue";
	public const string IssueCertificateLinkReturnUrlQueryParam = "returnUrl";

	/// <summary>
	/// Amount of time to keep sessions alive, while there are no changes being made to them.
	/// </summary>
	public static readonly TimeSpan IssueProcedureKeepAlive = TimeSpan.FromMinutes(5);

	/// <summary>
	/// Maximum number of subscriptions to show in select components.
	/// After that number, the spa shows a message telling to search for a specific subscription.
	/// </summary>
	public const int MaxShowingSubscriptions = 5;

	/// <summary>
	/// Fixed sentinel dates in UTC, well outside any real certificate lifetime.
	/// </summary>
	public static readonly DateTimeOffset BogusPastDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
	public static readonly DateTimeOffset BogusFutureDate = new DateTimeOffset(3000, 1, 1, 0, 0, 0, TimeSpan.Zero);

	public const int MinimumPhoneNumberDigits = 7;

	/// <summary>
	/// "&lt;#&gt;" prefix, then the message, CRLF, then the app hash (two format arguments).
	/// </summary>
	public const string AppHashSmsFormat = "<#> {0}\r\n{1}";

	public static class HeaderNames
	{
		public const string SubscriptionId = "X-Subscription";
	}

	public static class SmsTokenTemplateNames
	{
		public const string VerificationCode = "amplia_verification_code";
	}

	/// <summary>
	/// 32 bytes, the length of a SHA-256 digest.
	/// </summary>
	public const int ContentDigestLength = 32;

	/// <summary>
	/// Maximum size (in digits) supported for OTP codes
	/// </summary>
	public const int OtpCodeMaxSize = 8;

	/// <summary>
	/// Maximum number of additional OTP windows validation keepalive after last expected code window and actual latest generated code verification.
	/// </summary>
	public const int UsedOtpAdditionalWindowKeepalive = 2;

	/// <summary>
	/// What is considered as the RC/GC certificate holders' names. This excludes social name and other "extra" name types.
	/// </summary>
	public const NameTypeStrategies DefaultNameTypeStrategy = NameTypeStrategies.OnlyBirthName;

	/// <summary>
	/// 8 random bytes give up to 64-bit serial numbers.
	/// </summary>
	public const int SerialNumberBytesLength = 8;

	public const int ConfirmCodeLowerBound = 100000;
	/// <summary>
	/// With the lower bound this yields exactly six-digit codes, 100000 to 999999.
	/// </summary>
	public const int ConfirmCodeUpperBound = 1000000; // not included
	public const string ConfirmCodeSmsTokenPlaceholder = "{999999}";

	public const int IssueAttemptLimit = 3;

	/// <summary>
	/// Per-procedure attempt limit; ConfirmFailureLimit counts failures instead.
	/// </summary>
	public const int ConfirmAttemptPerProcedureLimit = 2;
	public const int ConfirmFailureLimit = 2;
}
