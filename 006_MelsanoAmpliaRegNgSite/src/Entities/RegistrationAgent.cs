/*
 * Holds a registration agent's contact, address, identity, training and enrollment data, linked to
 * a user, a registration authority and a service place. Status is kept as an enum and persisted
 * through StatusCode. The Can properties derive from Status which actions the current status
 * allows, and CanUpdate follows IsActive. Roles are checked against Constants.AgentRoles on every
 * assignment, including when RoleFlags is loaded from the database. Enrolled fingers round-trip
 * through a JSON column, and the subscription scope is the owning registration authority.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Newtonsoft.Json;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class RegistrationAgent : IAddress, IContact, IEntity
{
	public Guid Id { get; set; }

	[NotMapped]
	public DateTimeOffset CreationDate { get; set; }
	public DateTime CreationDateUtc
	{
		get => CreationDate.UtcDateTime;
		// As with UpdateDateUtc below, the column value is read as UTC with a zero offset.
		set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
	}

	[NotMapped]
	public DateTimeOffset UpdateDate { get; set; }
	public DateTime UpdateDateUtc
	{
		get => UpdateDate.UtcDateTime;
		set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
	}

	[NotMapped]
	public RegistrationAgentStatus Status { get; set; }
	
	[Required]
	[MaxLength(6)]
	public string StatusCode
	{
		// Stored in a six-character column and converted through EnumEncoding in both directions.
		get => EnumEncoding.GetCode(Status);
		set => Status = EnumEncoding.GetValue<RegistrationAgentStatus>(value);
	}

	public Guid UserId { get; set; }
	public User User { get; set; }

	public Guid RegistrationAuthorityId { get; set; }
	public RegistrationAuthority RegistrationAuthority { get; set; }

	public Guid ServicePlaceId { get; set; }
	public ServicePlace ServicePlace { get; set; }

	public bool AllowPresentialIssue { get; set; }
	public bool AllowVideoConferenceIssue { get; set; }

	[Required]
	[MaxLength(200)]
	public string EmailAddress { get; set; }

	[Required]
	[MaxLength(25)]
	public string Phone { get; set; }

	[MaxLength(25)]
	public string? AlternativePhone { get; set; }

	[MaxLength(200)]
	public string? AlternativeEmailAddress { get; set; }

	[MaxLength(100)]
	public string? Country { get; set; }

	[MaxLength(8)]
	public string? ZipCode { get; set; }

	[MaxLength(200)]
	public string? Street { get; set; }

	[MaxLength(50)]
	public string? AddressNumber { get; set; }

	[MaxLength(150)]
	public string? District { get; set; }

	[MaxLength(100)]
	public string? AddressComplement { get; set; }

	[MaxLength(100)]
	public string? City { get; set; }

	[MaxLength(2)]
	public string? StateCode { get; set; }

	[MaxLength(20)]
	public string? Identification { get; set; }

	[MaxLength(100)]
	public string? IdentificationExpediter { get; set; }

	[MaxLength(2)]
	public string? IdentificationFederativeUnit { get; set; }

	[MaxLength(200)]
	public string? MotherName { get; set; }

	[MaxLength(100)]
	public string? SocialName { get; set; }

	[MaxLength(200)]
	public string? GraphoscopyEntityName { get; set; }
	public DateTime? GraphoscopyConclusionDate { get; set; }

	[MaxLength(200)]
	public string? TrainingEntityName { get; set; }
	public DateTime? TrainingConclusionDate { get; set; }
	public TrainingType? TrainingType { get; set; }

	public EducationLevels? EducationLevel { get; set; }
	[MaxLength(200)]
	public string? EducationalInstitution { get; set; }
	/// <summary>
	/// Not nullable, so an agent saved without education data stores zero here.
	/// </summary>
	public int EducationConclusionYear { get; set; }
	public VoterTitleTypes? VoterTitleType { get; set; }
	[MaxLength(20)]
	public string? VoterTitleNumber { get; set; }
	[MaxLength(100)]
	public string? VoterTitleCity { get; set; }
	[MaxLength(2)]
	public string? VoterTitleState { get; set; }
	[MaxLength(20)]
	public string? VoterTitleZone { get; set; }
	[MaxLength(20)]
	public string? VoterTitleSection { get; set; }

	[MaxLength(20)]
	public string? WorkCardNumber { get; set; }
	[MaxLength(20)]
	public string? WorkCardSeries { get; set; }

	[NotMapped]
	public bool IsActive => Status is not RegistrationAgentStatus.Removed and not RegistrationAgentStatus.Canceled;

	[NotMapped]
	public bool CanEnable => Status is RegistrationAgentStatus.Disabled;

	/// <summary>
	/// Validating is not among these statuses; that status enables only CanApprove and CanCancel.
	/// </summary>
	[NotMapped]
	public bool CanDisable => Status is RegistrationAgentStatus.Disabled or RegistrationAgentStatus.Waiting or RegistrationAgentStatus.RegulationPending;

	[NotMapped]
	public bool CanSuspend => Status is RegistrationAgentStatus.Waiting;

	[NotMapped]
	public bool CanApprove => Status is RegistrationAgentStatus.Validating;

	[NotMapped]
	public bool CanApproveRegulation => Status is RegistrationAgentStatus.RegulationPending;

	[NotMapped]
	public bool CanAuthenticate => Status is RegistrationAgentStatus.Waiting or RegistrationAgentStatus.RegulationPending;

	[NotMapped]
	public bool CanCancel => Status is RegistrationAgentStatus.Validating;

	/// <summary>
	/// Any active agent may be updated, whatever its workflow status.
	/// </summary>
	[NotMapped]
	public bool CanUpdate => IsActive;

	/// <summary>
	/// Backing field for Roles; it stays null until Roles or RoleFlags is assigned.
	/// </summary>
	private IEnumerable<Roles> roles;
	[NotMapped]
	public IEnumerable<Roles> Roles 
	{
		get => roles;
		set
		{
			// Rejects the whole set if any role falls outside Constants.AgentRoles, names every
			// offending role in the message, and leaves the previous roles in place.
			if (value.Any(r => !Constants.AgentRoles.Contains(r)))
			{
				var invalid = string.Join(", ", value.Where(r => !Constants.AgentRoles.Contains(r)));
				throw new InvalidOperationException("One or more invalid roles for RegistrationAgent: " + invalid);
			}

			roles = value;
		}
	}

	public int RoleFlags
	{
		get => Roles.ToFlags();
		// Decoding goes through the Roles setter, so a stored flag outside the agent roles makes
		// loading the entity throw InvalidOperationException.
		set => Roles = EnumFlags.ToList<Roles>(value);
	}

	[NotMapped]
	public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(RegistrationAuthorityId);

	[NotMapped]
	EntityTypes IEntity.EntityType => EntityTypes.RegistrationAgent;

	public bool ConfirmationAlwaysRequired { get; set; }

	[MaxLength(50)]
	public string? EnrollmentId { get; set; }

	[NotMapped]
	public List<BodyPartTypes>? EnrolledFingers { get; set; }

	[MaxLength(50)]
	public string? EnrolledFingersJson
	{
		// Serialized as a JSON array of the enum values; null stays null, while an empty list
		// becomes "[]".
		get => EnrolledFingers == null ? null : JsonConvert.SerializeObject(EnrolledFingers);
		// Both null and empty strings clear the list, so "[]" is the only stored form that reads
		// back as an empty list.
		set => EnrolledFingers = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<List<BodyPartTypes>>(value) : null;
	}

	public bool EnrollmentApproved { get; set; }

	public Guid? EnrollmentRequestBlobId { get; set; }

	public bool CertificateApproved { get; set; }

	public Guid? CertificateBlobId { get; set; }

	[MaxLength(200)]
	public string? CertificateIssuerCommonName { get; set; }

	[MaxLength(40)]
	public string? CertificateSerialNumber { get; set; }

	public bool AllowCertificationAuthorityConfirmation { get; set; }

	public bool FraudPrevention { get; set; }

	[MaxLength(64)]
	public string? CertificateThumbprint { get; set; }

	/// <summary>
	/// Navigation to the report transactions recorded for this agent.
	/// </summary>
	public List<RegistrationAgentReportTransaction> ReportTransactions { get; set; }
}
