using System.Collections.Generic;
using System.Text;
using Melsano.AmpliaRegNg.Api;
using Melsano.Pki;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Fixed values the site shares between its services, entities and jobs (written from their callers).
/// </summary>
public static class Constants
{
	/// <summary>
	/// Roles granted through a registration agent; the others of a subscription access are kept apart.
	/// </summary>
	public static readonly IReadOnlyCollection<Roles> AgentRoles = new HashSet<Roles> {
		Roles.ValidationAgent,
		Roles.ConfirmationAgent,
		Roles.Supervisor,
		Roles.PendingRegistrationAgent,
		Roles.AgentPendingRegulatoryApproval,
		Roles.AgentValidator,
		Roles.RAAgent,
	};

	/// <summary>
	/// Roles given only by the application itself, never through the user-access screens.
	/// </summary>
	public static readonly IReadOnlyCollection<Roles> ReservedRoles = new HashSet<Roles> {
		Roles.SaleApp,
		Roles.PkiBrazilDailyReportSender,
		Roles.PreVideoIdentificationApp,
	};

	public static readonly IReadOnlyCollection<OrderStatus> ClosedOrderStatus = new HashSet<OrderStatus> {
		OrderStatus.Canceled,
		OrderStatus.Declined,
		OrderStatus.Issued,
		OrderStatus.Revoked,
	};

	public static readonly IReadOnlyCollection<OrderStatus> UncancellableOrderStatus = new HashSet<OrderStatus> {
		OrderStatus.Canceled,
		OrderStatus.Declined,
		OrderStatus.Issued,
		OrderStatus.Revoked,
	};

	/// <summary>
	/// Once approved for issuance, the holder's data can no longer change.
	/// </summary>
	public static readonly IReadOnlyCollection<OrderStatus> OrderDataLockedStatus = new HashSet<OrderStatus> {
		OrderStatus.WaitingIssue,
		OrderStatus.WaitingOnlineIssue,
		OrderStatus.Issued,
		OrderStatus.Revoked,
		OrderStatus.Canceled,
		OrderStatus.Declined,
	};

	/// <summary>
	/// Files that belong to the order (made during its processing), not to the holder's documents.
	/// </summary>
	public static readonly IReadOnlyCollection<string> OrderFileTypes = new HashSet<string> {
		HolderFileTypes.Revocation.ToString(),
		HolderFileTypes.Photo.ToString(),
	};

	public static readonly DigestAlgorithm AgreementSignatureDigestAlgorithm = DigestAlgorithm.SHA256;
	public static readonly DigestAlgorithm RegistrationAgentCertificateAuthenticationDigestAlgorithm = DigestAlgorithm.SHA256;
	public static readonly DigestAlgorithm PublicKeyDigestAlgorithm = DigestAlgorithm.SHA256;
	public static readonly DigestAlgorithm ThumbprintAlgorithm = DigestAlgorithm.SHA256;

	public static readonly Encoding DefaultBlobEncoding = new UTF8Encoding(false);
	public static readonly Encoding WebhookResponseEncoding = new UTF8Encoding(false);
	/// <summary>
	/// With a byte-order mark, so spreadsheets read the accents right.
	/// </summary>
	public static readonly Encoding CsvEncoding = new UTF8Encoding(true);

	/// <summary>
	/// JSON kept in database columns, nulls left out.
	/// </summary>
	public static readonly JsonSerializerSettings DatabaseJsonSerializerSettings = new() {
		NullValueHandling = NullValueHandling.Ignore,
	};

	/// <summary>
	/// E-mail templates a subscription may replace with its own asset (the certificate renewal mails).
	/// </summary>
	public static class CustomizableEmailTemplates
	{
		public static readonly IReadOnlyCollection<string> Templates = new HashSet<string> {
			"CertificateRenewalExpiredTemplate.html",
			"CertificateRenewalNearExpirationTemplate.html",
		};
	}

	/// <summary>
	/// Keys of the state entries (name/value rows) the caches and jobs keep.
	/// </summary>
	public static class StateEntries
	{
		public const string AlertCacheUpdateDateUtcTicks = "AlertCacheUpdateDateUtcTicks";
		public const string RootConfigurationCacheUpdateDateUtcTicks = "RootConfigurationCacheUpdateDateUtcTicks";
		public const string SafEntitiesLastUpdateDateUtcTicks = "SafEntitiesLastUpdateDateUtcTicks";
		public const string SafLastSyncDateUtcTicks = "SafLastSyncDateUtcTicks";
	}

	/// <summary>
	/// Status codes of a biometric collection as the PS-Bio status model keeps them.
	/// </summary>
	public static class NorletraPSBioStatusTypes
	{
		public const string Ok = "OK";
		public const string Pending = "PENDING";
		public const string Fraud = "FRAUD";
		public const string Duplicate = "DUPLICATE";
		public const string Error = "ERROR";
		public const string Canceled = "CANCELED";
		public const string Deleted = "DELETED";
	}
}
