/*
 * Defines the persisted record of a certificate order, which concrete order subclasses extend.
 * Most enum and date values appear twice: a typed property marked NotMapped that code works with,
 * and a mapped string, integer or UTC DateTime property that converts to and from it on each get
 * and set. Read-only predicates derive what the order may do next from Status, the assigned agents
 * and dates. RequiredValidationSteps, the CompletedValidationSteps list and the Set/Remove step
 * methods track validation progress. Issue keys are kept only in data-protected form, and the
 * attempt counters feed the clamped attempts-remaining helpers.
 */
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;
using EntityTypes = Melsano.AmpliaRegNg.Api.EntityTypes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using Melsano.Amplia.Api;
using Melsano.Abstractions;
using System;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using System.Linq;
using Microsoft.AspNetCore.DataProtection;
using Melsano.Spa.Api;
using System.Numerics;

namespace Melsano.AmpliaRegNg.Site.Entities;

/// <summary>
/// Subclasses must supply CertificateFormat. Some methods test for BrazilOrder by type and take a
/// different path for it.
/// </summary>
public abstract class Order : IEntity, IHasId
{
	/// <summary>
	/// Shared limit: the MaxLength attribute on CryptoDeviceSerialNumber uses this constant, and
	/// other code can apply the same limit.
	/// </summary>
	public const int CryptoDeviceSerialNumberMaxLength = 100;

	public const int CsrFileNameMaxLength = 100;

	public Guid Id
	{
		get;
		set;
	}

	public Guid? CreatorId
	{
		get;
		set;
	}

	public Agent Creator
	{
		get;
		set;
	}

	public abstract CertificateFormats CertificateFormat
	{
		get;
	}

	public Guid TypeId
	{
		get;
		set;
	}

	public CertificateType Type
	{
		get;
		set;
	}

	/// <summary>
	/// Typed validity period. Only its serialized form in Validity is mapped, so it is rebuilt
	/// every time Validity is assigned.
	/// </summary>
	[NotMapped]
	public Period ValidityPeriod
	{
		get;
		set;
	}

	[Required]
	[MaxLength(10)]
	public string Validity
	{
		// Serializes on every read and deserializes on every write, so ValidityPeriod and Validity
		// always describe the same period.
		get
		{
			return ValidityPeriod.Serialize();
		}
		set
		{
			ValidityPeriod = Period.Deserialize(value);
		}
	}

	public Guid? HolderTypeId
	{
		get;
		set;
	}

	public HolderType HolderType
	{
		get;
		set;
	}

	public Guid? ValidationAgentId
	{
		get;
		set;
	}

	public User ValidationAgent
	{
		get;
		set;
	}

	/// <summary>
	/// As a concurrency token, the value loaded with the entity is compared at save time. If
	/// another writer changed the confirmation agent in between, the save reports a concurrency
	/// conflict instead of overwriting it.
	/// </summary>
	[ConcurrencyCheck]
	public Guid? ConfirmationAgentId
	{
		get;
		set;
	}

	public User ConfirmationAgent
	{
		get;
		set;
	}

	private string number;

    [Required]
	[MaxLength(50)]
	public string Number
	{
		get
		{
			return number;
		}
		set
		{
			// Storing the raw value and recomputing NormalizedNumber in the same setter keeps the
			// two columns in step. A null number gives a null normalized number.
			number = value;
			NormalizedNumber = ((value == null) ? null : value.DbNormalizeNumber());
		}
	}

	/// <summary>
	/// The private setter means that, within this class, the Number setter is the only place that
	/// writes it.
	/// </summary>
	[MaxLength(50)]
	public string NormalizedNumber
	{
		get;
		private set;
	}

	private string saleNumber;

	[MaxLength(50)]
	public string SaleNumber
	{
		get
		{
			return saleNumber;
		}
		set
		{
			// Same pairing as Number: each assignment refreshes NormalizedSaleNumber, and null
			// stays null.
			saleNumber = value;
			NormalizedSaleNumber = ((value == null) ? null : value.DbNormalizeNumber());
		}
	}

	[MaxLength(50)]
	public string NormalizedSaleNumber
	{
		get;
		private set;
	}

	public Guid HolderId
	{
		get;
		set;
	}

	public Holder Holder
	{
		get;
		set;
	}

	[NotMapped]
	public CryptoDeviceProviders? CryptoDeviceProvider
	{
		get;
		set;
	}

	[MaxLength(10)]
	public string CryptoDeviceProviderCode
	{
		get
		{
			return CryptoDeviceProvider?.GetCode();
		}
		set
		{
			// Both null and the empty string read back as no provider, and the getter returns null
			// when no provider is set. An empty column therefore round-trips to null.
			CryptoDeviceProvider = (string.IsNullOrEmpty(value) ? null : value.GetValue<CryptoDeviceProviders>());
		}
	}

	[MaxLength(CryptoDeviceSerialNumberMaxLength)]
	public string CryptoDeviceSerialNumber
	{
		get;
		set;
	}

	[MaxLength(255)]
	public string CryptoDeviceManufacturer
	{
		get;
		set;
	}

	[MaxLength(255)]
	public string CryptoDeviceModel
	{
		get;
		set;
	}

	[NotMapped]
	public IssueTypes IssueType
	{
		get;
		set;
	}

	[Required]
	[MaxLength(2)]
	public string IssueTypeCode
	{
		// Required code column for IssueType. Unlike OriginalIssueTypeCode, the setter has no null
		// or empty branch and always parses the value.
		get
		{
			return IssueType.GetCode();
		}
		set
		{
			IssueType = value.GetValue<IssueTypes>();
		}
	}

	/// <summary>
	/// When set, CanChangeIssueType checks this value in preference to the current IssueType.
	/// </summary>
	[NotMapped]
	public IssueTypes? OriginalIssueType
	{
		get;
		set;
	}

	[MaxLength(2)]
	public string OriginalIssueTypeCode
	{
		get
		{
			return OriginalIssueType?.GetCode();
		}
		set
		{
			OriginalIssueType = (string.IsNullOrEmpty(value) ? null : value.GetValue<IssueTypes>());
		}
	}

	/// <summary>
	/// Reads through the Type navigation, so Type must be loaded before this is accessed.
	/// </summary>
	public KeyMediaTypes KeyMediaType => Type.KeyMediaType;

	[NotMapped]
	public OrderStatus Status
	{
		get;
		set;
	}

	/// <summary>
	/// A concurrency token: two writers that load the same status and both change it cannot both
	/// save.
	/// </summary>
	[Required]
	[MaxLength(10)]
	[ConcurrencyCheck]
	public string StatusCode
	{
		get
		{
			return Status.GetCode();
		}
		set
		{
			Status = value.GetValue<OrderStatus>();
		}
	}

	[NotMapped]
	public DateTimeOffset? MaxConfirmationDate
	{
		get;
		set;
	}

	/// <summary>
	/// Stores the instant as a UTC DateTime. Reading converts to UTC, so a value with offset +03:00
	/// comes back three hours earlier. Writing attaches offset zero; a Local-kind DateTime whose
	/// local offset is not zero makes the DateTimeOffset constructor throw, while Utc and
	/// Unspecified values are taken as UTC. The other *Utc properties follow this same pattern.
	/// </summary>
	public DateTime? MaxConfirmationDateUtc
	{
		get
		{
			return MaxConfirmationDate?.UtcDateTime;
		}
		set
		{
			MaxConfirmationDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public DateTimeOffset? IssueDate
	{
		get;
		set;
	}

	public DateTime? IssueDateUtc
	{
		get
		{
			return IssueDate?.UtcDateTime;
		}
		set
		{
			IssueDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public DateTimeOffset? ValidationDate
	{
		get;
		set;
	}

	public DateTime? ValidationDateUtc
	{
		get
		{
			return ValidationDate?.UtcDateTime;
		}
		set
		{
			ValidationDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public DateTimeOffset? ConfirmationDate
	{
		get;
		set;
	}

	public DateTime? ConfirmationDateUtc
	{
		get
		{
			return ConfirmationDate?.UtcDateTime;
		}
		set
		{
			ConfirmationDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public bool IsDeclined => Status == OrderStatus.Declined;

	/// <summary>
	/// Without a MaxConfirmationDate the order never expires. Issued and archived orders never
	/// expire either. The comparison is strict, so exactly at the deadline the order is not yet
	/// expired.
	/// </summary>
	public bool IsExpired(ITimeProvider timeProvider)
	{
		DateTimeOffset now = timeProvider.Now;
		DateTimeOffset? maxConfirmationDate = MaxConfirmationDate;
		if (maxConfirmationDate.HasValue)
		{
			return now > maxConfirmationDate.GetValueOrDefault() && !IsIssued;
		}
		return false;
	}

	/// <summary>
	/// Counts both Issued and Archived as issued, so an archived order keeps reporting true here.
	/// </summary>
	[NotMapped]
	public bool IsIssued
	{
		get
		{
			if (Status != OrderStatus.Issued)
			{
				return Status == OrderStatus.Archived;
			}
			return true;
		}
	}

    /// <summary>
    /// Unlike IsIssued, only the Issued status qualifies. An issued order with no
    /// CertificateValidityStartDate is operative at once; otherwise it becomes operative once the
    /// start date is at or before the provider's current time.
    /// </summary>
    public bool IsOperative(ITimeProvider timeProvider)
    {
		if (Status == OrderStatus.Issued)
		{
			if (CertificateValidityStartDate.HasValue)
			{
				if (CertificateValidityStartDate.HasValue)
				{
					return CertificateValidityStartDate.Value <= timeProvider.Now;
				}
				return false;
			}
			return true;
		}
		return false;
	}

	[NotMapped]
	public DateTimeOffset CreationDate
	{
		get;
		set;
	}

	/// <summary>
	/// CreationDate is not nullable, so an order whose creation date was never set reads back as
	/// the default DateTimeOffset.
	/// </summary>
	public DateTime CreationDateUtc
	{
		get
		{
			return CreationDate.UtcDateTime;
		}
		set
		{
			CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
		}
	}

	[NotMapped]
	public DateTimeOffset UpdateDate
	{
		get;
		set;
	}

	public DateTime UpdateDateUtc
	{
		get
		{
			return UpdateDate.UtcDateTime;
		}
		set
		{
			UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
		}
	}

	public Guid? EvidencesStorageId
	{
		get;
		set;
	}

	public Guid? CsrStorageId
	{
		get;
		set;
	}

	[MaxLength(CsrFileNameMaxLength)]
	public string CsrFileName
	{
		get;
		set;
	}

	public bool CsrPreUploaded
	{
		get;
		set;
	}

	public string Comment
	{
		get;
		set;
	}

	public Guid? ReusedOrderId
	{
		get;
		set;
	}

	/// <summary>
	/// Self-reference to another Order identified by ReusedOrderId.
	/// </summary>
	public Order ReusedOrder
	{
		get;
		set;
	}

	public List<Notification> Notifications
	{
		get;
		set;
	}

	public List<OrderStatusTransition> OrderStatusTransitions
	{
		get;
		set;
	}

	public List<OrderTransaction> OrderTransactions
	{
		get;
		set;
	}

	public Guid RegistrationAuthorityId
	{
		get;
		set;
	}

	public RegistrationAuthority RegistrationAuthority
	{
		get;
		set;
	}

	public Guid? OriginalRegistrationAuthorityId
	{
		get;
		set;
	}

	public RegistrationAuthority OriginalRegistrationAuthority
	{
		get;
		set;
	}

	[MaxLength(10)]
	public string ValidationIbgeCode
	{
		get;
		set;
	}

	public Guid? AgreementStorageId
	{
		get;
		set;
	}

	public Guid? AgreementSignatureStorageId
	{
		get;
		set;
	}

	/// <summary>
	/// Also a concurrency token, so concurrent writes to this link conflict at save time.
	/// </summary>
	[ConcurrencyCheck]
	public Guid? AmpliaCertificateId
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? RevocationDate
	{
		get;
		set;
	}

	public DateTime? RevocationDateUtc
	{
		get
		{
			return RevocationDate?.UtcDateTime;
		}
		set
		{
			RevocationDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public List<OrderValidationSteps> CompletedValidationSteps
	{
		get;
		set;
	}

	/// <summary>
	/// The step list is persisted as a single integer through ToFlags. On assignment, a fresh list
	/// is rebuilt from that integer, replacing whatever list was held before.
	/// </summary>
	public int CompletedValidationStepsFlags
	{
		get
		{
			return CompletedValidationSteps.ToFlags();
		}
		set
		{
			CompletedValidationSteps = value.ToList<OrderValidationSteps>().ToList();
		}
	}

	[MaxLength(200)]
	public string ProtectedIssueKey1
	{
		get;
		set;
	}

	/// <summary>
	/// Reverses SetIssueKey1 using the protector from CreateIssueKeyProtector. The Data Protection
	/// Unprotect call throws a CryptographicException if the payload was altered or its key cannot
	/// be found.
	/// </summary>
	public string GetIssueKey1(IDataProtectionProvider dataProtectionProvider)
	{
		return dataProtectionProvider.CreateIssueKeyProtector().Unprotect(ProtectedIssueKey1);
	}

	/// <summary>
	/// Only the protected payload is kept on the entity; the plain password is never stored in a
	/// property.
	/// </summary>
	public void SetIssueKey1(IDataProtectionProvider dataProtectionProvider, string password)
	{
		ProtectedIssueKey1 = dataProtectionProvider.CreateIssueKeyProtector().Protect(password);
	}

	/// <summary>
	/// Returns false whenever the feature is disabled. Otherwise it is true for every issue type
	/// except Safe.
	/// </summary>
	public bool UsesIssueKey1(bool issueKey1Disabled)
	{
		if (!issueKey1Disabled)
		{
			return IssueType != IssueTypes.Safe;
		}
		return false;
	}

	[MaxLength(200)]
	public string ProtectedIssueKey2
	{
		get;
		set;
	}

	public string GetIssueKey2(IDataProtectionProvider dataProtectionProvider)
	{
		return dataProtectionProvider.CreateIssueKeyProtector().Unprotect(ProtectedIssueKey2);
	}

	public void SetIssueKey2(IDataProtectionProvider dataProtectionProvider, string password)
	{
		ProtectedIssueKey2 = dataProtectionProvider.CreateIssueKeyProtector().Protect(password);
	}

	public AuthenticationLock SubjectLock
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? ConfirmationQueueEnterDate
	{
		get;
		set;
	}

	public DateTime? ConfirmationQueueEnterDateUtc
	{
		get
		{
			return ConfirmationQueueEnterDate?.UtcDateTime;
		}
		set
		{
			ConfirmationQueueEnterDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	/// <summary>
	/// Archiving is allowed exactly when IsExpired holds for the same time provider.
	/// </summary>
	public bool CanArchive(ITimeProvider timeProvider)
	{
		return IsExpired(timeProvider);
	}

	[NotMapped]
	public bool CanUnlinkConfirmation
	{
		get
		{
			if (Status == OrderStatus.PendingConfirmation)
			{
				return ConfirmationAgentId.HasValue;
			}
			return false;
		}
	}

	[NotMapped]
	public bool CanUnlinkValidation
	{
		// Allowed in Pending or PendingApproval, and only when a validation agent is linked.
		get
		{
			if (Status != OrderStatus.Pending && Status != OrderStatus.PendingApproval)
			{
				return false;
			}
			return ValidationAgentId.HasValue;
		}
	}

	[NotMapped]
	public bool CanChangeIssueType
	{
		get
		{
			// Requires Pending status, a linked validation agent, and WasEverPending still false.
			// The original issue type wins when present. For example, if OriginalIssueType is
			// Legal and IssueType has already been changed, this stays true; if OriginalIssueType
			// is null, the current IssueType must be Legal.
			if (Status == OrderStatus.Pending && ValidationAgentId.HasValue && !WasEverPending)
			{
				return (OriginalIssueType ?? IssueType) == IssueTypes.Legal;
			}
			return false;
		}
	}

	[NotMapped]
	public bool CanCancel => !Constants.UncancellableOrderStatus.Contains(Status);

	[NotMapped]
	public bool CanForcePendency => Status == OrderStatus.PendingValidation;

	/// <summary>
	/// Data is treated as locked for every status in the Constants lock set.
	/// </summary>
	[NotMapped]
	public bool IsDataLocked => Constants.OrderDataLockedStatus.Contains(Status);

	[NotMapped]
	public bool IsApproved
	{
		get
		{
			// Approval is reported for Approved and every later status listed here (Issued,
			// Archived); all other statuses, including pending ones, give false.
			return Status switch
			{
				OrderStatus.Approved => true, 
				OrderStatus.Issued => true, 
				OrderStatus.Archived => true, 
				_ => false, 
			};
		}
	}

	/// <summary>
	/// A stored flag kept apart from Status. IsIssued and IsApproved read only Status, never this
	/// flag.
	/// </summary>
	public bool IsArchived
	{
		get;
		set;
	}

	public void SetCompletedValidationStep(OrderValidationSteps step)
	{
		// Adds the step only if it is missing, so the list never holds the same step twice through
		// this method.
		if (!CompletedValidationSteps.Contains(step))
		{
			CompletedValidationSteps.Add(step);
		}
	}

	public void RemoveCompletedValidationStep(OrderValidationSteps step)
	{
		// Replaces the list with a filtered copy instead of editing it in place, removing every
		// occurrence of the step.
		CompletedValidationSteps = CompletedValidationSteps.Where((OrderValidationSteps s) => s != step).ToList();
	}

	public void RemoveCompletedValidationSteps(List<OrderValidationSteps> steps)
	{
		// Same replace-with-filtered-copy approach, dropping every step found in the given list.
		CompletedValidationSteps = CompletedValidationSteps.Where((OrderValidationSteps s) => !steps.Contains(s)).ToList();
	}

	[NotMapped]
	public DateTimeOffset? LastResendIssueNotificationDate
	{
		get;
		set;
	}

	public DateTime? LastResendIssueNotificationDateUtc
	{
		get
		{
			return LastResendIssueNotificationDate?.UtcDateTime;
		}
		set
		{
			LastResendIssueNotificationDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public DateTimeOffset? CertificateValidityStartDate
	{
		get;
		set;
	}

	public DateTime? CertificateValidityStartDateUtc
	{
		get
		{
			return CertificateValidityStartDate?.UtcDateTime;
		}
		set
		{
			CertificateValidityStartDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public DateTimeOffset? CertificateValidityEndDate
	{
		get;
		set;
	}

	public DateTime? CertificateValidityEndDateUtc
	{
		get
		{
			return CertificateValidityEndDate?.UtcDateTime;
		}
		set
		{
			CertificateValidityEndDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	public Guid? DossierStorageId
	{
		get;
		set;
	}

	public Guid? AdditionalDossierStorageId
	{
		get;
		set;
	}

	public bool HasChangesAfterDossierSignature
	{
		get;
		set;
	}

	public Guid? SignedValidationAgreementStorageId
	{
		get;
		set;
	}

	public Guid? RevocationDocumentStorageId
	{
		get;
		set;
	}

	[MaxLength(40)]
	public string SerialNumber
	{
		get;
		set;
	}

	[NotMapped]
	public bool HasSerialNumber => !string.IsNullOrEmpty(SerialNumber);

	public BigInteger GetSerialNumberInteger()
	{
		// Fails fast when there is no serial number. After that check, BigInteger.Parse reads the
		// text as a decimal integer and throws FormatException for non-numeric text.
		if (!HasSerialNumber)
		{
			throw new InvalidOperationException();
		}
		return BigInteger.Parse(SerialNumber);
	}

	public string GetSerialNumberDerHexValue()
	{
		// Passes the parsed integer to Util.GetDerValue and hex-encodes the result. It inherits
		// both exceptions from GetSerialNumberInteger.
		return Util.GetDerValue(GetSerialNumberInteger()).ConvertToHexString();
	}

	public Guid? CustomerAccountId
	{
		get;
		set;
	}

	public CustomerAccount CustomerAccount
	{
		get;
		set;
	}

	/// <summary>
	/// A new specifier is built on each read, keyed only by RegistrationAuthorityId.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(RegistrationAuthorityId);

	/// <summary>
	/// Explicit interface implementation: the entity type is visible only through IEntity.
	/// </summary>
	EntityTypes IEntity.EntityType => EntityTypes.Order;

	public Guid? ActiveVideoConferenceId
	{
		get;
		set;
	}

	public VideoConference ActiveVideoConference
	{
		get;
		set;
	}

	public List<VideoConference> VideoConferences
	{
		get;
		set;
	}

	/// <summary>
	/// Returns null when Type is not loaded, and an empty list for Safe orders. Otherwise the list
	/// always starts with Instruction, Subject and Sensitive, then appends optional steps in a
	/// fixed order. Example: a Legal order whose Type enables only the documents step, with holder
	/// email validation off and the fraud flag on, yields Instruction, Subject, Sensitive,
	/// Documents, Document, FraudDetection.
	/// </summary>
	public List<OrderValidationSteps> RequiredValidationSteps(bool safEnabled, bool holderEmailValidationEnabled)
	{
		if (Type == null)
		{
			return null;
		}
		if (IssueType == IssueTypes.Safe)
		{
			return new List<OrderValidationSteps>();
		}
		List<OrderValidationSteps> list = new List<OrderValidationSteps>
		{
			OrderValidationSteps.Instruction,
			OrderValidationSteps.Subject,
			OrderValidationSteps.Sensitive
		};
		if (Type.DocumentsStepEnabled)
		{
			list.Add(OrderValidationSteps.Documents);
		}
		if (holderEmailValidationEnabled)
		{
			list.Add(OrderValidationSteps.HolderContact);
		}
		if (Type.BiometricsStepEnabled)
		{
			list.Add(OrderValidationSteps.Biometrics);
		}
		if (IssueType == IssueTypes.Legal)
		{
			list.Add(OrderValidationSteps.Document);
		}
		if (safEnabled)
		{
			list.Add(OrderValidationSteps.FraudDetection);
		}
		if (Type.ValidationsStepEnabled)
		{
			list.Add(OrderValidationSteps.Validations);
		}
		return list;
	}

	/// <summary>
	/// A row-version timestamp used as the concurrency token for the whole row.
	/// </summary>
	[Required]
	[Timestamp]
	public byte[] RowVersion
	{
		get;
		set;
	}

	public string GetActiveVideoConferenceNumber()
	{
		// Throws if no active conference is linked or it was not loaded with the order. Otherwise
		// it joins the order number and the conference index; for example, number A1 with index 3
		// gives "A1-3".
		if (ActiveVideoConference == null)
		{
			throw new Exception("Order has no video active conference (or it was not included) to get video conference number");
		}
		return $"{Number}-{ActiveVideoConference.Index}";
	}

	public bool Suspected
	{
		get;
		set;
	}

	public bool IgnoreAutomaticSafMatch
	{
		get;
		set;
	}

	public bool LivenessSucceeded
	{
		get;
		set;
	}

	public bool LivenessBypassed
	{
		get;
		set;
	}

	public Guid? LivenessSessionId
	{
		get;
		set;
	}

	public int LivenessSessionCount
	{
		get;
		set;
	}

	public int LivenessCount
	{
		get;
		set;
	}

	public int LivenessReleasedSessionCount
	{
		get;
		set;
	}

	public Guid? LivenessBioSubjectId
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? LivenessDate
	{
		get;
		set;
	}

	public DateTime? LivenessDateUtc
	{
		get
		{
			return LivenessDate?.UtcDateTime;
		}
		set
		{
			LivenessDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	public Guid? FaceAuthenticationSessionId
	{
		get;
		set;
	}

	public bool FaceAuthenticationSucceeded
	{
		get;
		set;
	}

	public int FaceAuthenticationCount
	{
		get;
		set;
	}

	public int FaceAuthenticationReleasedCount
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? FaceAuthenticationDate
	{
		get;
		set;
	}

	public DateTime? FaceAuthenticationDateUtc
	{
		get
		{
			return FaceAuthenticationDate?.UtcDateTime;
		}
		set
		{
			FaceAuthenticationDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[NotMapped]
	public bool RequiresVideoConferenceFaceAuthentication
	{
		get
		{
			// Needed only for Legal orders that have a liveness bio subject and a successful
			// liveness result.
			if (IssueType == IssueTypes.Legal && LivenessBioSubjectId.HasValue)
			{
				return LivenessSucceeded;
			}
			return false;
		}
	}

    public List<WaitingResourcesReasons> GetPendingPreValidationAnalyses()
	{
		List<WaitingResourcesReasons> list = new List<WaitingResourcesReasons>();
		// Only a BrazilOrder supplies a resolved NorletraPS status; other subclasses get null and
		// skip the biometrics check.
		BiometricCollectionStatus? norletraPSBiometricCollectionStatus = (this as BrazilOrder)?.GetResolvedNorletraPSBioStatus();
		if (norletraPSBiometricCollectionStatus != null)
		{
			BiometricCollectionStatus valueOrDefault = norletraPSBiometricCollectionStatus.GetValueOrDefault();
			if (valueOrDefault == BiometricCollectionStatus.PendingAnalysis || valueOrDefault == BiometricCollectionStatus.InAnalysis)
			{
				list.Add(Melsano.AmpliaRegNg.Api.WaitingResourcesReasons.BiometricsAnalysis);
			}
		}
		List<DocumentValidation> documentValidations = DocumentValidations;
		// A null list adds nothing. Only validations that are automatic (not awaiting manual
		// approval) and still lack a CompletedDate count as pending.
		if (documentValidations != null && documentValidations.Any((DocumentValidation v) => !v.RequiresManualApproval && !v.CompletedDate.HasValue))
		{
			list.Add(Melsano.AmpliaRegNg.Api.WaitingResourcesReasons.DocumentValidation);
		}
		// The result is freshly computed. It is not written into WaitingResourcesReasons.
		return list;
	}

	public int GetFaceAuthenticationAttemptsRemaining(int maxAttempts)
	{
		// Released attempts are handed back. For example, max 3, count 5 and released 3 give 3 -
		// (5 - 3) = 1; any result at or below zero is returned as 0.
		int num = maxAttempts - (FaceAuthenticationCount - FaceAuthenticationReleasedCount);
		if (num <= 0)
		{
			return 0;
		}
		return num;
	}

	public bool RequiresPreValidationPhoto(bool safEnabled, bool holderEmailValidationEnabled, BiometricCollectionTypes biometricCollectionType)
	{
		// The photo step depends on holder email validation being enabled and on the order being
		// Legal; if either fails, the rest is not checked.
		if (!holderEmailValidationEnabled)
		{
			return false;
		}
		if (IssueType != IssueTypes.Legal)
		{
			return false;
		}
		// NorletraPS collection applies only to BrazilOrder, so other orders never need the photo.
		if (biometricCollectionType == BiometricCollectionTypes.NorletraPS && !(this is BrazilOrder))
		{
			return false;
		}
		// Null from RequiredValidationSteps (Type not loaded) falls through to false.
		return RequiredValidationSteps(safEnabled, holderEmailValidationEnabled)?.Contains(OrderValidationSteps.Biometrics) ?? false;
	}

	public bool RequiresPreValidationDocument(bool safEnabled, bool holderEmailValidationEnabled, BiometricCollectionTypes biometricCollectionType)
	{
		// Uses exactly the same conditions as the photo requirement.
		return RequiresPreValidationPhoto(safEnabled, holderEmailValidationEnabled, biometricCollectionType);
	}

	public int GetPreValidationLivenessAttemptsRemaining(int maxAttempts)
	{
		// Same clamped arithmetic as the face-authentication count, based on liveness sessions
		// minus released sessions.
		int num = maxAttempts - (LivenessSessionCount - LivenessReleasedSessionCount);
		if (num <= 0)
		{
			return 0;
		}
		return num;
	}

	public int GetPreValidationDocumentAttemptsRemaining(int maxAttempts)
	{
		// No release counter applies here, so every document match counts against the maximum; the
		// result is clamped at 0.
		int num = maxAttempts - PreValidationDocumentMatchCount;
		if (num <= 0)
		{
			return 0;
		}
		return num;
    }

	public bool HasCapturedHolderBiometrics(BiometricCollectionTypes biometricCollectionType)
	{
		// NorletraPS capture is tracked by PreValidationPhotoCaptured, not by a completed step. A null
		// step list reads as false.
		if (biometricCollectionType != BiometricCollectionTypes.NorletraPS)
		{
			return CompletedValidationSteps?.Contains(OrderValidationSteps.Biometrics) ?? false;
		}
		return PreValidationPhotoCaptured;
	}

	public bool PreValidationPhotoCaptured
	{
		get;
		set;
	}

	public bool PreValidationDocumentCaptured
	{
		get;
		set;
	}

	public Guid? PreValidationDocumentMatchSessionId
	{
		get;
		set;
	}

	public int PreValidationDocumentMatchCount
	{
		get;
		set;
	}

	public bool? PreValidationDocumentFaceMatched
	{
		get;
		set;
	}

	public int? PreValidationDocumentMatchLevel
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? PreValidationDocumentDate
	{
		get;
		set;
	}

	public DateTime? PreValidationDocumentDateUtc
	{
		get
		{
			return PreValidationDocumentDate?.UtcDateTime;
		}
		set
		{
			PreValidationDocumentDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	public Guid? LivenessLastImageStorageId
	{
		get;
		set;
	}

	public Guid? LivenessTrailStorageId
	{
		get;
		set;
	}

    public Guid? LivenessLastAttemptId
	{
		get;
		set;
	}

	[NotMapped]
	public List<ConfirmationRequirementReasons> ConfirmationRequirementReasons
	{
		get;
		set;
	}

	/// <summary>
	/// Same integer-flags storage as CompletedValidationStepsFlags.
	/// </summary>
	public int ConfirmationRequirementReasonsFlags
	{
		get
		{
			return ConfirmationRequirementReasons.ToFlags();
		}
		set
		{
			ConfirmationRequirementReasons = value.ToList<ConfirmationRequirementReasons>().ToList();
		}
	}

	[NotMapped]
	public PaymentTypes? PaymentType
	{
		get;
		set;
	}

	[MaxLength(8)]
	public string PaymentTypeCode
	{
		get
		{
			return PaymentType?.GetCode();
		}
		set
		{
			// Only null maps to no payment type. An empty string is passed to GetValue, unlike
			// CryptoDeviceProviderCode, which treats empty as null.
			PaymentType = ((value == null) ? null : value.GetValue<PaymentTypes>());
		}
	}

	[MaxLength(50)]
	public string ValidationAgentIpAddress
	{
		get;
		set;
	}

	[MaxLength(50)]
	public string IssuerIpAddress
	{
		get;
		set;
	}

	public List<DocumentValidation> DocumentValidations
	{
		get;
		set;
	}

	public bool DocumentValidationEverRunned
	{
		get;
		set;
	}

	public Guid? SafSearchByQueryStorageId
	{
		get;
		set;
	}

	public Guid? SafSearchByOrderDataStorageId
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? LastResourceUpdateDate
	{
		get;
		set;
	}

	/// <summary>
	/// A concurrency token: concurrent updates that both move this timestamp conflict at save time.
	/// </summary>
	[ConcurrencyCheck]
	public DateTime? LastResourceUpdateDateUtc
	{
		get
		{
			return LastResourceUpdateDate?.UtcDateTime;
		}
		set
		{
			LastResourceUpdateDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	/// <summary>
	/// Once true, CanChangeIssueType returns false for this order.
	/// </summary>
	public bool WasEverPending
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? VideoIdentificationValidationQueueEnterDate
	{
		get;
		set;
	}

	public DateTime? VideoIdentificationValidationQueueEnterDateUtc
	{
		get
		{
			return VideoIdentificationValidationQueueEnterDate?.UtcDateTime;
		}
		set
		{
			VideoIdentificationValidationQueueEnterDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	public Guid? VideoIdentificationSessionId
	{
		get;
		set;
	}

	public Guid? VideoIdentificationBlobId
	{
		get;
		set;
	}

	public Guid? VideoIdentificationReportBlobId
	{
		get;
		set;
	}

	public Guid? VideoIdentificationResponseBlobId
	{
		get;
		// The internal setter limits assignment to code in the same assembly.
		internal set;
	}

	public bool IssuerAcceptedVideoIdentificationTerms
	{
		get;
		set;
	}

	public bool VideoIdentificationWaivedCriteriaAcceptance
	{
		get;
		set;
	}

	public List<OrderOtp> Otps
	{
		get;
		set;
	}

	[MaxLength(200)]
	public string CertificatePrivateKeyId
	{
		get;
		set;
	}

	[NotMapped]
	public DateTimeOffset? ApprovalDate
	{
		get;
		set;
	}

	public DateTime? ApprovalDateUtc
	{
		get
		{
			return ApprovalDate?.UtcDateTime;
		}
		set
		{
			ApprovalDate = ((value == null) ? null : new DateTimeOffset(value.Value, TimeSpan.Zero));
		}
	}

	[MaxLength(15)]
	public string MachineName
	{
		get;
		set;
	}

	[MaxLength(32)]
	public string MachineUserName
	{
		get;
		set;
	}

	[NotMapped]
	public List<WaitingResourcesReasons> WaitingResourcesReasons
	{
		get;
		set;
	}

	/// <summary>
	/// Same integer-flags storage as the other reason lists.
	/// </summary>
	public int WaitingResourcesReasonsFlags
	{
		get
		{
			return WaitingResourcesReasons.ToFlags();
		}
		set
		{
			WaitingResourcesReasons = value.ToList<WaitingResourcesReasons>().ToList();
		}
	}

	public bool Alert
	{
		get;
		set;
	}

	public bool VideoIdentificationUsingApiIntegration
	{
		get;
		set;
	}

	public string ExternalVideoConferenceUrl
	{
		get;
		set;
	}

	public int SchemeVersion
	{
		get;
		set;
	} = 2;
}
