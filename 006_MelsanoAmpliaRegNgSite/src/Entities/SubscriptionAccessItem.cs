/*
 * One typed access entry under a SubscriptionAccess; its item type is stored as a text code and
 * its permission set as a single integer of flags.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SubscriptionAccessItem {
	public Guid Id { get; set; }

	public Guid SubscriptionAccesId { get; set; }

	public SubscriptionAccess SubscriptionAccess { get; set; }

	[NotMapped]
	public SubscriptionAccesItemTypes SubscriptionAccesItemType { get; set; }

	[Required]
	[MaxLength(15)]
	public String SubscriptionAccesItemTypeCode {
		get => SubscriptionAccesItemType.GetCode();
		set => SubscriptionAccesItemType = value.GetValue<SubscriptionAccesItemTypes>();
	}

	[NotMapped]
	public IEnumerable<Permissions> Permissions { get; set; }

	/// <summary>
	/// Stored form of Permissions: reading combines the set into one flag value through EnumFlags,
	/// and writing replaces the set with the flags decoded from the value.
	/// </summary>
	public int PermissionFlags {
		get => EnumFlags.ToFlags(this.Permissions);
		set => this.Permissions = EnumFlags.ToList<Permissions>(value);
	}
}
