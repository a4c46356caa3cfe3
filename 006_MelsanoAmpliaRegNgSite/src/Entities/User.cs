using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class User : Agent, IUser<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>, IAgent<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>, IEntity, IHasId {
	private string emailAddress;
	private string identifier;

	public override Melsano.Spa.Api.AgentTypes Type => Melsano.Spa.Api.AgentTypes.User;

	public override EntityTypes EntityType => EntityTypes.User;

	[Required]
	[MaxLength(200)]
	public string Subject { get; set; }

	[MaxLength(200)]
	public string EmailAddress {
		get => this.emailAddress;
		// Also refreshes NormalizedEmailAddress, which has no public setter. A null address clears
		// both.
		set {
			this.emailAddress = value;
			this.NormalizedEmailAddress = value?.DbNormalize();
		}
	}

	[MaxLength(200)]
	public string NormalizedEmailAddress { get; private set; }

	[NotMapped]
	public List<SubscriptionAccess> InheritedSubscriptions { get; set; }

	[NotMapped]
	public Guid? ParentId { get; set; }

	[NotMapped]
	public IEnumerable<string> ParentRootRoles { get; set; }

	[Required]
	[MaxLength(20)]
	public String Identifier {
		get => this.identifier;
		// Keeps NormalizedIdentifier in step, the same way EmailAddress does. Both are capped at
		// 20 characters.
		set {
			this.identifier = value;
			this.NormalizedIdentifier = value?.DbNormalize();
		}
	}

	[MaxLength(20)]
	public String NormalizedIdentifier { get; private set; }

	/// <summary>
	/// Data de nascimento do usuário
	/// </summary>
	public DateTime? BirthDate { get; set; }

	/// <summary>
	/// Data da última atualização cadastral do usuário
	/// </summary>
	[NotMapped]
	public DateTimeOffset ProfileUpdateDate { get; set; }

	/// <summary>
	/// Only the UTC column is stored, and a value read back is treated as UTC.
	/// </summary>
	public DateTime ProfileUpdateDateUtc {
		get => this.ProfileUpdateDate.UtcDateTime;
		set => this.ProfileUpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
	}

	[NotMapped]
	public DateTimeOffset? LastAccessDate { get; set; }

	/// <summary>
	/// Null stays null. Any other value is treated as UTC.
	/// </summary>
	public DateTime? LastAccessDateUtc {
		get => this.LastAccessDate?.UtcDateTime;
		set => this.LastAccessDate = (value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null);
	}

	/// <summary>
	/// Define se o usuário conseguiu ultrapassar a quantidade maxima de tentativas de login
	/// </summary>
	public Boolean IsAuthenticationLocked { get; set; }

	/// <summary>
	/// Informações extras do usuário vinculado ao CPF
	/// </summary>
	public Guid? ExtraInformationId { get; set; }

	public UserExtraInformation ExtraInformation { get; set; }

	/// <summary>
	/// Solicitações created by this user, open/pending
	/// </summary>
	public List<Order> ValidationOrders { get; set; }

	/// <summary>
	/// Solicitações de confirmação created by this user, open/pending
	/// </summary>
	public List<Order> ConfirmationOrders { get; set; }

	public List<RegistrationAgent> RegistrationAgent { get; set; }

	/// <summary>
	/// Users are not scoped to any subscription; as entities they always report the root.
	/// </summary>
	SubscriptionSpecifier IEntity.SubscriptionSpecifier => SubscriptionSpecifier.Root;
}
