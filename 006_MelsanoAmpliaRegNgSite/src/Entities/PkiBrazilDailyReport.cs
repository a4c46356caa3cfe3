/*
 * Tracks one daily report per certification authority and date, holding the produced blob id, the
 * generation time as a UTC column and a Pending flag. Its subscription scope comes from
 * CertificationAuthorityId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class PkiBrazilDailyReport : IEntity
{
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	[NotMapped]
	public EntityTypes EntityType => EntityTypes.PkiBrazilDailyReport;

	[NotMapped]
	public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.FromDbSubscriptionId(CertificationAuthorityId);

	public Guid CertificationAuthorityId { get; set; }
	public CertificationAuthority CertificationAuthority { get; set; }

	public DateTime Date { get; set; }

	public Guid? BlobId { get; set; }

	[NotMapped]
	public DateTimeOffset? DateGenerated { get; set; }
	public DateTime? DateGeneratedUtc
	{
		get => DateGenerated?.UtcDateTime;
		// A null column value clears DateGenerated; any other value is read as UTC with a zero
		// offset.
		set => DateGenerated = value == null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
	}

	public bool Pending { get; set; }
}
