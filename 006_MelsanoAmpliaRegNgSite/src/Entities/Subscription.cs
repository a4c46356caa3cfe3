/*
 * Abstract base for stored subscriptions, holding names, contact, address, the responsible person,
 * status and timestamps. The Name, CorporateName and City setters also store a DbNormalize copy in
 * a column with a private setter. Status and dates are persisted as a code and UTC columns, and
 * several Can flags derive the allowed actions from Status. Hierarchy placement, entity type and
 * event mapping are left abstract for subclasses such as ServicePlace.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Entities;

public abstract class Subscription : EngineSubscription, ISubscription, IContact, IAddress, IEntity, IHasId {
	[Required]
	[MaxLength(300)]
	public String Name {
		get => this.name;
		// Each write refreshes NormalizedName; a null name gives a null normalized value through
		// the null-conditional call.
		set {
			this.name = value;
			this.NormalizedName = value?.DbNormalize();
		}
	}
	private string name;

	[MaxLength(300)]
	public String NormalizedName { get; private set; }

	[Required]
	[MaxLength(300)]
	public String CorporateName {
		get => this.corporateName;
		set {
			this.corporateName = value;
			this.NormalizedCorporateName = value?.DbNormalize();
		}
	}
	private string corporateName;

	[MaxLength(300)]
	public String NormalizedCorporateName { get; private set; }

	[MaxLength(300)]
	public String Alias { get; set; }

	[Required]
	[MaxLength(200)]
	public String EmailAddress { get; set; }

	[MaxLength(200)]
	public String AlternativeEmailAddress { get; set; }

	[Required]
	[MaxLength(25)]
	public String Phone { get; set; }

	[NotMapped]
	public string FormattedPhone {
		// Null or empty phones are returned unchanged, so only non-empty numbers reach
		// Util.FormatPhoneNumber.
		get {
			if( String.IsNullOrEmpty(this.Phone) ) {
				return (this.Phone);
			}
			return (Util.FormatPhoneNumber(this.Phone));
		}
	}

	[MaxLength(25)]
	public String AlternativePhone { get; set; }

	public Guid ResponsibleId { get; set; }
	public Responsible Responsible { get; set; }

	/// <summary>
	/// Current Subscription status
	/// </summary>
	[NotMapped]
	public SubscriptionStatus Status { get; set; }

	[Required]
	[MaxLength(3)]
	public String StatusCode {
		get => Status.GetCode();
		set => Status = value.GetValue<SubscriptionStatus>();
	}

	/// <summary>
	/// Data da criação do registro
	/// </summary>
	[NotMapped]
	public DateTimeOffset CreationDate { get; set; }

	/// <summary>
	/// Reading gives the UTC instant, and writing assumes the stored value is UTC; UpdateDateUtc
	/// follows the same pairing.
	/// </summary>
	public DateTime CreationDateUtc {
		get => this.CreationDate.UtcDateTime;
		set => this.CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
	}

	/// <summary>
	/// Data da última atualização do registro
	/// </summary>
	[NotMapped]
	public DateTimeOffset UpdateDate { get; set; }

	public DateTime UpdateDateUtc {
		get => this.UpdateDate.UtcDateTime;
		set => this.UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
	}

	/// <summary>
	/// Data do despacho (deferimento / indeferimento) de algum registro
	/// </summary>
	public DateTime? DispatchDate { get; set; }

	[Required]
	[MaxLength(100)]
	public String Country { get; set; }

	[MaxLength(16)]
	public String ZipCode { get; set; }

	[Required]
	[MaxLength(200)]
	public String Street { get; set; }

	[Required]
	[MaxLength(50)]
	public String AddressNumber { get; set; }

	[MaxLength(200)]
	public String District { get; set; }

	[MaxLength(200)]
	public String AddressComplement { get; set; }

	[Required]
	[MaxLength(100)]
	public String City {
		get => this.city;
		// Same rule as Name: every write keeps NormalizedCity in step.
		set {
			this.city = value;
			this.NormalizedCity = value?.DbNormalize();
		}
	}
	private string city;

	[MaxLength(100)]
	public String NormalizedCity { get; private set; }

	[Required]
	[MaxLength(30)]
	public String StateCode { get; set; }

	[NotMapped]
	public Boolean CanEnable { get => this.Status == SubscriptionStatus.Inactive; }

	/// <summary>
	/// Allowed from Inactive as well as Active; every other status returns false.
	/// </summary>
	[NotMapped]
	public Boolean CanDisable { get => this.Status == SubscriptionStatus.Inactive || this.Status == SubscriptionStatus.Active; }

	[NotMapped]
	public Boolean CanSuspend { get => this.Status == SubscriptionStatus.Active; }

	[NotMapped]
	public Boolean CanApproveAccreditation { get => this.Status == SubscriptionStatus.WaitingApproval; }

	[NotMapped]
	public Boolean CanCancelAccreditation { get => this.Status == SubscriptionStatus.WaitingApproval; }

	/// <summary>
	/// Every status except Locked and LockedForFix allows updates.
	/// </summary>
	[NotMapped]
	public Boolean CanUpdate { get => (this.Status != SubscriptionStatus.Locked && this.Status != SubscriptionStatus.LockedForFix); }

	public abstract SubscriptionTypes SubType { get; }

	/// <summary>
	/// ServicePlace fills this with the chain of ids from itself up to its certification authority.
	/// </summary>
	[NotMapped]
	public abstract List<Guid> PathToCA { get; }

	public abstract SubscriptionSpecifier ParentSubscriptionSpecifier { get; }

	public abstract EntityTypes EntityType { get; }

	public abstract SubscriptionSpecifier SubscriptionSpecifier { get; }

	public abstract EventTypes GetEvent(SubscriptionActionTypes actionTypes);

	/// <summary>
	/// Explicit IHasId implementation that returns the Id inherited from EngineSubscription.
	/// </summary>
	Guid IHasId.Id => base.Id;
}
