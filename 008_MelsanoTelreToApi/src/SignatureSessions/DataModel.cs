/*
 * Defines the request, response and summary shapes for a signing API: signature sessions,
 * signature inspection, archival-signature extension, PDF stamping, subscriptions, users, webhooks
 * and timestamp providers. Almost every type is a plain property bag, and detailed "Model" types
 * inherit their "Summary" type so they carry every summary field plus extras. Validation is
 * declared with data-annotation attributes, which do nothing until a validator reads them.
 * Behaviour lives in only a few places: a Newtonsoft.Json converter that writes TimeSpan values as
 * whole milliseconds, a validation attribute that accepts a string only if it compiles as a
 * regular expression, FailableResponse, whose Success is computed from Failure, and
 * FileReferenceModel, whose obsolete aliases forward to current properties.
 */
using Melsano.DataAnnotations;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Api.AttributeCertificate;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Api.Webhooks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.SignatureSessions {
	/// <summary>
	/// Base of SignatureSessionModel, which inherits these five properties; Duration is nullable,
	/// so a session can be reported without one.
	/// </summary>
	public class SignatureSessionSummary {
		public Guid Id { get; set; }
		public SignatureSessionStatus Status { get; set; }
		public Guid SubscriptionId { get; set; }
		public DateTimeOffset DateCreated { get; set; }
		public TimeSpan? Duration { get; set; }
	}
}

namespace Melsano.TelreTo.Api.SignatureSessions {
	/// <summary>
	/// Mixes per-session switches with subscription-level values such as SubscriptionName,
	/// DocumentKeyMask and DocumentKeyLength; PendingSignatures identifies each waiting file by id,
	/// name and content type.
	/// </summary>
	public class SignatureSessionOptions {
		public SignatureSessionStatus Status { get; set; }
		public string ReturnUrl { get; set; }
		public List<AcceptableFileNamePattern> AcceptableFileNamePatterns { get; set; }
		public bool BackgroundProcessingEnabled { get; set; }
		public bool UploadsEnabled { get; set; }
		public bool DownloadsEnabled { get; set; }
		public bool HasFileValidationApi { get; set; }
		public string SubscriptionName { get; set; }
		public string DocumentKeyMask { get; set; }
		public int DocumentKeyLength { get; set; }
		public bool CloudCertsAvailable { get; set; }
		public bool CloudCertificatesOnly { get; set; }
		public List<SignatureSessionPendingSignature> PendingSignatures { get; set; }
		public List<CertificateRequirement> CertificateRequirements { get; set; }
	}

	public class SignatureSessionPendingSignature {
		public Guid Id { get; set; }
		public string FileName { get; set; }
		public string FileContentType { get; set; }
	}

	/// <summary>
	/// PdfSignatureOptions and CmsSignatureOptions appear both here and on each
	/// SignatureSessionDocumentData entry, so a request can carry options at both levels.
	/// </summary>
	public class CreateSignatureSessionRequest {
		/// <summary>
		/// MaxLength caps ReturnUrl and CallbackArgument at 1024 characters; a null value passes
		/// MaxLength.
		/// </summary>
		[MaxLength(1024)]
		public string ReturnUrl { get; set; }
		public Guid? SecurityContextId { get; set; }
		[MaxLength(1024)]
		public string CallbackArgument { get; set; }
		public bool EnableBackgroundProcessing { get; set; }
		public bool DisableDownloads { get; set; }
		public bool CloudCertificatesOnly { get; set; }
		/// <summary>
		/// Maps each key to a list, so one key can hold several values, e.g. "tag" -&gt; ["a",
		/// "b"]; per-document Metadata and subscription DefaultDocumentMetadata use the same shape.
		/// </summary>
		public Dictionary<string, List<string>> DocumentMetadata { get; set; }
		public List<SignatureSessionDocumentData> Documents { get; set; }
		public List<CertificateRequirement> CertificateRequirements { get; set; }
		public PdfSignatureOptions PdfSignatureOptions { get; set; }
		public CmsSignatureOptions CmsSignatureOptions { get; set; }
	}

	/// <summary>
	/// Id and File are both nullable here, so any rule that one of them be set comes only from the
	/// AtLeastOneProperty attribute listing them.
	/// </summary>
	[AtLeastOneProperty("Id", "File")]
	public class SignatureSessionDocumentData {
		public Guid? Id { get; set; }
		public FileReferenceModel File { get; set; }
		public Dictionary<string, List<string>> Metadata { get; set; }
		public string DocumentKey { get; set; }
		public SignatureTypes? SignatureType { get; set; }
		public PdfSignatureOptions PdfSignatureOptions { get; set; }
		public CmsSignatureOptions CmsSignatureOptions { get; set; }
	}

	/// <summary>
	/// Argument is a plain string whose meaning this class does not fix; the same type also comes
	/// back as UploadCertificateResponse.UnfulfilledRequirement.
	/// </summary>
	public class CertificateRequirement {
		public CertificateRequirementTypes Type { get; set; }
		public string Argument { get; set; }
	}

	public class CreateSignatureSessionResponse {
		public Guid SessionId { get; set; }
		public string RedirectUrl { get; set; }
	}

	public class SignatureSessionModel : SignatureSessionSummary {
		public string ProcessingErrorCode { get; set; }
		public string CallbackArgument { get; set; }
		public CertificateModel SignerCertificate { get; set; }
		public List<SignatureSessionDocumentSummary> Documents { get; set; }
	}

	public class FileDescription {
		public string Name { get; set; }
		public string ContentType { get; set; }
		public long Length { get; set; }
	}

	/// <summary>
	/// Certificate is Required, and CertificateReferenceModel itself lists Id and Content for the
	/// same AtLeastOneProperty check used here for File and SignatureId.
	/// </summary>
	[AtLeastOneProperty("File", "SignatureId")]
	public class PrepareSessionSignatureRequest {
		public FileReferenceModel File { get; set; }
		public Guid? SignatureId { get; set; }
		[Required]
		public CertificateReferenceModel Certificate { get; set; }
		public string DocumentKey { get; set; }
	}

	/// <summary>
	/// Success and Failure are stored independently here, unlike FailableResponse where Success is
	/// computed, so nothing in this class keeps them consistent.
	/// </summary>
	public class PrepareSessionSignatureResponse {
		public bool Success { get; set; }
		public PrepareSessionSignatureFailures? Failure { get; set; }
		/// <summary>
		/// The initializer sets it to true on every new instance, and Newtonsoft.Json does not skip
		/// Obsolete properties, so it is still written to JSON.
		/// </summary>
		[Obsolete("This property is kept only for backward compatibility and is always `true`")]
		public bool SupportsPreview { get; set; } = true;
		/// <summary>
		/// CompleteCloudSignatureRequest carries exactly this State/ToSignHash pair, while
		/// CompleteSignatureRequestV2 pairs State with the produced signature bytes.
		/// </summary>
		public string State { get; set; }
		public DigestAlgorithmAndValueModel ToSignHash { get; set; }
	}

	/// <summary>
	/// Signatures batches several State/ToSignHash pairs; TrustServiceSession has the same name and
	/// type as the field CompleteCloudCertificateAuthResponse adds.
	/// </summary>
	public class PerformCloudSignaturesRequest {
		public string TrustServiceSession { get; set; }
		public List<CompleteCloudSignatureRequest> Signatures { get; set; }
	}

	public class CompleteCloudSignatureRequest {
		public string State { get; set; }
		public DigestAlgorithmAndValueModel ToSignHash { get; set; }
	}

	/// <summary>
	/// Validate defaults to true, so a JSON body that omits it deserializes with Validate true
	/// rather than false.
	/// </summary>
	public class UploadCertificateRequest {
		[Required]
		public byte[] Certificate { get; set; }
		public Guid? SecurityContextId { get; set; }
		public bool Validate { get; set; } = true;
	}

	public class UploadCertificateResponse {
		public bool Success { get; set; }
		public UploadCertificateFailures? Failure { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
		public CertificateRequirement UnfulfilledRequirement { get; set; }
		public Guid? CertificateId { get; set; }
		public CertificateModel Certificate { get; set; }
	}

	public class CompleteCloudCertificateAuthResponse : UploadCertificateResponse {
		public string TrustServiceSession { get; set; }
	}

	/// <summary>
	/// RequiredAttribute rejects only a null list; an empty Signatures list passes.
	/// </summary>
	public class SubmitSignaturesRequest {
		[Required]
		public List<CompleteSignatureRequestV2> Signatures { get; set; }
	}

	/// <summary>
	/// Required on a string also rejects empty and whitespace-only values by default, so Language
	/// must have content; Cpf may be omitted.
	/// </summary>
	public class TspDiscoveryRequest {
		public string Cpf { get; set; }
		[Required]
		public string Language { get; set; }
	}

	/// <summary>
	/// DateSigned is nullable, so a document can be listed with a status but no signing date.
	/// </summary>
	public class SignatureSessionDocumentSummary : DocumentSummary {
		public DocumentStatus Status { get; set; }
		public DateTimeOffset? DateSigned { get; set; }
	}

	public class SessionCompletionStatus {
		public bool Completed { get; set; }
		public double Progress { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Signature {
	/// <summary>
	/// On byte[] Required checks only for null, so an empty Signature array passes; State must be a
	/// non-empty, non-whitespace string.
	/// </summary>
	public class CompleteSignatureRequestV2 {
		[Required]
		public string State { get; set; }
		[Required]
		public byte[] Signature { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Signature {
	/// <summary>
	/// Only File is Required; MinActiveTimestampValidityDays is nullable, so a request may leave it
	/// unset, and ReturnTimestampModels defaults to false.
	/// </summary>
	public class ExtendArchivalSignatureRequest {
		[Required]
		public Melsano.TelreTo.Api.FileReferenceModel File { get; set; }
		public Guid? SecurityContextId { get; set; }
		public bool ReturnTimestampModels { get; set; }
		public int? MinActiveTimestampValidityDays { get; set; }
	}

	/// <summary>
	/// ActiveTimestampBefore and ActiveTimestampAfter share one shape, so the two timestamps can be
	/// compared field by field; DaysUntilExpiration and RecommendedExtensionDate are not nullable.
	/// </summary>
	public class ExtendArchivalSignatureResponse {
		public bool Extended { get; set; }
		public Melsano.TelreTo.Api.FileReferenceModel File { get; set; }
		public ArchiveTimestampInfo ActiveTimestampBefore { get; set; }
		public ArchiveTimestampInfo ActiveTimestampAfter { get; set; }
		public int DaysUntilExpiration { get; set; }
		public DateTimeOffset RecommendedExtensionDate { get; set; }
	}

	public class ArchiveTimestampInfo {
		public CadesTimestampModel TimestampModel { get; set; }
		public DateTimeOffset DateIssued { get; set; }
		public DateTimeOffset DateExpires { get; set; }
	}
}

namespace Melsano.TelreTo.Api.SignatureInspection {
	/// <summary>
	/// Only File is Required; every flag defaults to false, and DataFile and DataHashes may both be
	/// null.
	/// </summary>
	public class InspectSignatureRequest {
		[Required]
		public FileReferenceModel File { get; set; }
		public bool Validate { get; set; }
		public Guid? SecurityContextId { get; set; }
		public bool IgnoreRevocationStatusUnknown { get; set; }
		public bool TrustUncertifiedSigningTime { get; set; }
		public FileReferenceModel DataFile { get; set; }
		public List<DigestAlgorithmAndValueModel> DataHashes { get; set; }
		public bool ExtractEncapsulatedContent { get; set; }
	}

	/// <summary>
	/// HasEncapsulatedContent and EncapsulatedContentType are nullable, so the response can leave
	/// them unset instead of reporting false or a default enum value.
	/// </summary>
	public class InspectSignatureResponse {
		public bool Success { get; set; }
		public InspectSignatureFailures? Failure { get; set; }
		public DigestAlgorithms? MissingDataHash { get; set; }
		public List<SignerModel> Signers { get; set; }
		public DocumentSummary Document { get; set; }
		public bool? HasEncapsulatedContent { get; set; }
		public CmsContentTypes? EncapsulatedContentType { get; set; }
		public FileReferenceModel EncapsulatedContent { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Subscriptions {
	public class SubscriptionData {
		[Required]
		public string Name { get; set; }
		public string Alias { get; set; }
		public Dictionary<string, List<string>> DefaultDocumentMetadata { get; set; }
	}

	/// <summary>
	/// Extends the engine subscription model with file-name patterns and the default metadata also
	/// accepted by SubscriptionData.
	/// </summary>
	public class SubscriptionModel : Melsano.Spa.Api.Subscriptions.EngineSubscriptionModel {
		public List<AcceptableFileNamePattern> AcceptableFileNamePatterns { get; set; }
		public Dictionary<string, List<string>> DefaultDocumentMetadata { get; set; }
	}
}

namespace Melsano.TelreTo.Api {
	/// <summary>
	/// TimestampTier is a string here, while StandardTimestampTiers exposes Guid values.
	/// </summary>
	public class StampPdfRequest {
		[Required]
		public FileReferenceModel File { get; set; }
		public string TimestampTier { get; set; }
		/// <summary>
		/// The pattern ^[^.]*$ allows only strings without a dot: "Approval1" passes, "Form.Sig"
		/// fails. Null and empty values pass both this and MaxLength.
		/// </summary>
		[MaxLength(100)]
		[RegularExpression("^[^.]*$", ErrorMessage = "The provided custom signature field name cannot contain a dot.")]
		public string CustomSignatureFieldName { get; set; }
		[MaxLength(1024)]
		public string Reason { get; set; }
		public bool ForceBlobResult { get; set; }
		public PadesVisualRepresentationModel VisualRepresentation { get; set; }
	}

	public class StampPdfResponse {
		public FileReferenceModel File { get; set; }
	}

	/// <summary>
	/// Closes SignerSummary over CertificateModel, so Certificate is the full model here; the
	/// generic constraint requires CertificateModel to derive from CertificateSummary.
	/// </summary>
	public class SignerModel : SignerSummary<CertificateModel> {
		public DigestAlgorithmAndValueModel MessageDigest { get; set; }
		public SignatureAlgorithmAndValueModel Signature { get; set; }
		public SignaturePolicyIdentifierModel SignaturePolicy { get; set; }
		public DateTimeOffset? SigningTime { get; set; }
		public DateTimeOffset? CertifiedDateReference { get; set; }
		public List<CadesTimestampModel> Timestamps { get; set; }
		public List<CadesTimestampModel> ArchiveTimestamps { get; set; }
		public bool IsDocumentTimestamp { get; set; }
		public string SignatureFieldName { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
		public bool? HasLtv { get; set; }
		public XmlSignedEntityTypes? XmlSignedEntityType { get; set; }
		public XmlElementModel XmlSignedElement { get; set; }
		public List<AttributeCertificateModel> AttributeCertificates { get; set; }
		public StandardTrustAnchors? StandardTrustAnchor { get; set; }
	}

	/// <summary>
	/// Non-generic closure over CertificateSummary; C# allows it to share its name with the generic
	/// base because they differ in arity.
	/// </summary>
	public class SignerSummary : SignerSummary<CertificateSummary> {
	}

	public class SignerSummary<TCertificateModel> where TCertificateModel : CertificateSummary {
		public TCertificateModel Certificate { get; set; }
		public DateTimeOffset Date { get; set; }
	}

	/// <summary>
	/// Required rejects an empty ContentType string but not an empty Content array, since only
	/// strings are checked for emptiness.
	/// </summary>
	public class BlobModel {
		[Required]
		public byte[] Content { get; set; }
		[Required]
		public string ContentType { get; set; }
	}

	/// <summary>
	/// Exposes the certificate three ways at once: raw Encoded bytes, a PemEncoded string and a
	/// DownloadUrl.
	/// </summary>
	public class CertificateFullModel : CertificateModel {
		public byte[] Encoded { get; set; }
		public string PemEncoded { get; set; }
		public string DownloadUrl { get; set; }
	}

	[AtLeastOneProperty("Id", "Content")]
	public class CertificateReferenceModel {
		public Guid? Id { get; set; }
		public byte[] Content { get; set; }
	}

	/// <summary>
	/// Limit defaults to 10 when not supplied; the struct constraint makes Cursor a
	/// Nullable&lt;TCursor&gt;, so with TCursor = Guid it can be null and omitted.
	/// </summary>
	public class PaginatedListByCursorParams<TCursor> where TCursor : struct {
		public int Limit { get; set; } = 10;
		public TCursor? Cursor { get; set; }
		public Spa.Api.PaginationOrders Order { get; set; }
	}

	public class ErrorModelV2 : Spa.Api.ErrorModel<ErrorCodesV2> {
		public ValidationResultsModel ValidationResults { get; set; }
		public string Detail { get; set; }
	}

	public class EventModel : Spa.Api.Events.EventModel<EventTypes, EntityTypes> {
	}

	/// <summary>
	/// Choice is stored alongside all three value properties, and this class does not stop more
	/// than one of them being set.
	/// </summary>
	public class GeneralNameModel {
		public GeneralNameChoices Choice { get; set; }
		public NameModel DirectoryName { get; set; }
		public OtherNameModel OtherName { get; set; }
		public string Uri { get; set; }
	}

	public class OtherNameModel {
		public string TypeId { get; set; }
		public byte[] Encoded { get; set; }
		public string DisplayHtml { get; set; }
	}

	/// <summary>
	/// Held as static readonly fields because a Guid cannot be a C# const.
	/// </summary>
	public static class StandardTimestampTiers {
		public static readonly Guid Default = Guid.Empty;
		public static readonly Guid PkiBrazil = new Guid("a402df41-8559-47b2-a05c-be555bf66310");
		public static readonly Guid MelsanoTest = new Guid("9e5b9ccd-1916-49e7-bb99-9eb259ab00f8");
	}

	public class TimeSpanMillisecondsConverter : JsonConverter {

		/// <summary>
		/// Claims both TimeSpan and Nullable&lt;TimeSpan&gt;, so one registered instance handles
		/// either property type.
		/// </summary>
		public override bool CanConvert(Type objectType) {
			return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
		}

		/// <summary>
		/// A null Nullable&lt;TimeSpan&gt; arrives as a null object, fails the TimeSpan test and is
		/// written as JSON null. Otherwise the long cast drops fractions: 1.5 s writes 1500, 2.7 ms
		/// writes 2.
		/// </summary>
		public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) {
			if (value is TimeSpan) {
				var timeSpan = (TimeSpan)value;
				writer.WriteValue((long)timeSpan.TotalMilliseconds);
			} else {
				writer.WriteNull();
			}
		}

		public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			// JSON null is an error only for the non-nullable type; for TimeSpan? it becomes null.
			if (reader.TokenType == JsonToken.Null) {
				if (objectType == typeof(TimeSpan)) {
					throw new JsonSerializationException("Cannot convert null to non-nullable TimeSpan.");
				} else {
					return null;
				}
			}

			// Integer and float tokens are both accepted, so 1500 reads back as 1.5 seconds; a
			// string such as "00:00:01" falls through to the exception below.
			if (reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.Integer) {
				return TimeSpan.FromMilliseconds(Convert.ToDouble(reader.Value));
			}

			throw new JsonSerializationException(string.Format("Unexpected token {0} when parsing TimeSpan.", reader.TokenType));
		}
	}

	public class TransactionModel : TransactionSummary {
		public string Details { get; set; }
		public TimestampTierSummary TimestampTier { get; set; }
	}

	/// <summary>
	/// Every filter is nullable, so only the filters a caller sets narrow the search.
	/// </summary>
	public class TransactionSearchParams : Melsano.Spa.Api.PaginatedSearchParams {
		public DateTimeOffset? StartDate { get; set; }
		public DateTimeOffset? EndDate { get; set; }
		public TransactionTypesV2? Type { get; set; }
		public Guid? AgentId { get; set; }
		public Guid? InvoiceId { get; set; }
	}

	public class TransactionSummary {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public DateTimeOffset Date { get; set; }
		public TransactionTypesV2 Type { get; set; }
		public Guid? AgentId { get; set; }
		public bool HasMoreInfo { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Webhooks {
	/// <summary>
	/// Response and Exception hold the text that the summary's HasResponse and HasException flags
	/// report on.
	/// </summary>
	public class FileValidationEventModel : FileValidationEventSummary {
		public string Response { get; set; }
		public string Exception { get; set; }
	}

	public class FileValidationEventSummary {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public DateTimeOffset Date { get; set; }
		public int Duration { get; set; }
		public bool Success { get; set; }
		public int ResponseStatusCode { get; set; }
		public bool HasResponse { get; set; }
		public bool HasException { get; set; }
	}

	public class WebhookEventModel {
		public WebhookEventTypes Type { get; set; }
		public Documents.DocumentModel Document { get; set; }
	}

	public class WebhookNotificationModel : WebhookNotificationSummary {
	}

	/// <summary>
	/// Attempts counts delivery tries, while DateLastAttempt, LastResponseStatusCode and
	/// LastResponseTime are nullable and can stay empty when no attempt is recorded.
	/// </summary>
	public class WebhookNotificationSummary {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public WebhookEventTypes Type { get; set; }
		public EntityTypes EntityType { get; set; }
		public Guid EntityId { get; set; }
		public DateTimeOffset DateEmitted { get; set; }
		public bool Notified { get; set; }
		public int Attempts { get; set; }
		public DateTimeOffset? DateLastAttempt { get; set; }
		public int? LastResponseStatusCode { get; set; }
		public int? LastResponseTime { get; set; }
		public bool ErrorResponseAvailable { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Users {
	public class UserData : Melsano.Spa.Api.Users.EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles> {
	}

	/// <summary>
	/// Adds only Cpf to the engine user model closed over this API's access and role types.
	/// </summary>
	public class UserModel : Melsano.Spa.Api.Users.EngineUserModel<SubscriptionAccessModel, RootRoles> {
		public string Cpf { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Timestamp {
	public class TimestampProviderCallModel : TimestampProviderCallSummary {
		public int? HttpStatusCode { get; set; }
		public string TspStatusCode { get; set; }
		public string TspFailure { get; set; }
		public string TspStatusString { get; set; }
		public string RawResponseDownloadLink { get; set; }
		public string Exception { get; set; }
	}

	public class TimestampProviderCallSearchParams : Melsano.Spa.Api.PaginatedSearchParams {
		public DateTimeOffset? StartDate { get; set; }
		public DateTimeOffset? EndDate { get; set; }
	}

	/// <summary>
	/// Id is a string here, unlike the Guid ids on neighbouring types, and DurationMS is a long
	/// while TimestampRequestSummary uses an int.
	/// </summary>
	public class TimestampProviderCallSummary {
		public string Id { get; set; }
		public TimestampProviderSummary Provider { get; set; }
		public long DurationMS { get; set; }
		public DateTimeOffset Date { get; set; }
		public bool Success { get; set; }
		public Guid RequestId { get; set; }
	}

	public class TimestampProviderSummary {
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
	}

	public class TimestampProviderModel : TimestampProviderSummary {
		public List<TimestampTierSummary> Tiers { get; set; }
		public bool IsEnabled { get; set; }
		public string Url { get; set; }
		public string Username { get; set; }
		public string AuthenticationMethod { get; set; }
		public string Protocol { get; set; }
		public string Method { get; set; }
		public string CertificateStore { get; set; }
		public string CertificateThumbprint { get; set; }
		public string PfxPath { get; set; }
		public string DefaultPolicy { get; set; }
		public bool StoreRawResponses { get; set; }
		public bool DangerousAcceptAnyServerCertificate { get; set; }
		public string ServerCertificateThumbprint { get; set; }
	}

	/// <summary>
	/// ProviderCalls is a list, so one timestamp request can record several provider calls, each
	/// with its own status and exception text.
	/// </summary>
	public class TimestampRequestModel : TimestampRequestSummary {
		public DigestAlgorithmAndValueModel Digest { get; set; }
		public List<TimestampProviderCallModel> ProviderCalls { get; set; }
		public string TimestampDownloadLink { get; set; }
		public string TimestampRequestDownloadLink { get; set; }
		public string TimestampResponseDownloadLink { get; set; }
		public string TsaCertificateDownloadLink { get; set; }
	}

	public class TimestampRequestSummary {
		public Guid Id { get; set; }
		public TimestampTierSummary Tier { get; set; }
		public int DurationMS { get; set; }
		public DateTimeOffset Date { get; set; }
		public bool Success { get; set; }
		public Guid? SubscriptionId { get; set; }
	}

	public class TimestampTierModel : TimestampTierSummary {
		public List<TimestampProviderSummary> Providers { get; set; }
	}

	public class TimestampTierSearchParams : Melsano.Spa.Api.PaginatedSearchParams {
		public DateTimeOffset? StartDate { get; set; }
		public DateTimeOffset? EndDate { get; set; }
	}

	public class TimestampTierSummary {
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public bool Restricted { get; set; }
		public bool Enabled { get; set; }
	}
}

namespace Melsano.TelreTo.Api {
	/// <summary>
	/// A marker with no members; it applies only to enums, at most once, and is not inherited.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
	public sealed class FortFaceServerEnumAttribute : Attribute {
	}

	/// <summary>
	/// AtLeastOneProperty lists Content, BlobToken and Url; Length and Name are carried alongside
	/// whichever is set.
	/// </summary>
	[AtLeastOneProperty("Content", "BlobToken", "Url")]
	public class FileReferenceModel {
		/// <summary>
		/// Location has no storage of its own: reading it returns Url and setting it overwrites
		/// Url. Newtonsoft.Json still serializes it, so output carries the value twice, and when
		/// JSON holds both names the later one wins.
		/// </summary>
		[Obsolete("Use Url instead")]
		public string Location {
			get { return Url; }
			set { Url = value; }
		}
		public string MimeType { get; set; }
		/// <summary>
		/// Forwards to MimeType the same way Location forwards to Url.
		/// </summary>
		[Obsolete("Use MimeType instead")]
		public string ContentType {
			get { return MimeType; }
			set { MimeType = value; }
		}
		public byte[] Content { get; set; }
		public string BlobToken { get; set; }
		public string Url { get; set; }
		public string Name { get; set; }
		public long Length { get; set; }
	}

	public class RegexPatternAttribute : ValidationAttribute {


		/// <summary>
		/// Null and empty strings are valid, any non-string is invalid, and any other string is
		/// valid only if it compiles as a pattern.
		/// </summary>
		public override bool IsValid(object value) {
			if (null == value) {
				return true;
			}
			if (!(value is string stringValue)) {
				return false;
			}
			if (string.IsNullOrEmpty(stringValue)) {
				return true;
			}
			try {
				// Building the Regex throws on a malformed pattern such as "[a-z", which makes it
				// invalid. IsMatch on empty input runs the pattern once, with the three-second
				// timeout bounding that run.
				new global::System.Text.RegularExpressions.Regex(stringValue, global::System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromSeconds(3)).IsMatch("");
				return true;
			}
			catch {
				// Every exception counts as invalid, a match timeout included.
				return false;
			}
		}
	}

	/// <summary>
	/// Completed is stored independently of Response, and QueryUrl and QueryAfter are separate
	/// fields on the same status object.
	/// </summary>
	public class DeferrableOperationStatus<TResponse> where TResponse : class {
		public bool Completed { get; set; }
		public string QueryUrl { get; set; }
		public TimeSpan? QueryAfter { get; set; }
		public TResponse Response { get; set; }
	}

	/// <summary>
	/// Success has no setter and is derived entirely from Failure: Failure null gives Success true,
	/// and any enum value gives false.
	/// </summary>
	public class FailableResponse<TFailure> where TFailure : struct, Enum {
		public bool Success => !Failure.HasValue;
		public TFailure? Failure { get; set; }
	}

	/// <summary>
	/// Adds a Result next to the failure flag; nothing clears Result when Failure is set.
	/// </summary>
	public class FailableResponse<TFailure, TResult> : FailableResponse<TFailure> where TFailure : struct, Enum {
		public TResult Result { get; set; }
	}

	public class LegacySystemInfo : Melsano.Spa.Api.SystemInfo {
		public string ProductVersionAnnotation { get; set; }
	}

	/// <summary>
	/// Data, Hash and DigestInfo are separate byte arrays; this class does not derive any one of
	/// them from another.
	/// </summary>
	public class SignatureParametersModel {
		public SignatureAlgorithmIdentifier SignatureAlgorithm { get; set; }
		public byte[] Data { get; set; }
		public byte[] Hash { get; set; }
		public byte[] DigestInfo { get; set; }
	}
}
