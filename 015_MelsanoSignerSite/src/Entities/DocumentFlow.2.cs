/*
 * Entity for a named document flow tied to a subscription and a creating agent, with creation and
 * update times exposed as DateTimeOffset but stored through UTC DateTime columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
	public class DocumentFlow
	{

		public Guid Id { get; set; }

		[Required]
		[MaxLength(200)]
		public string Name { get; set; }


		[Required]
		[MaxLength(200)]
		public string DataJsonStorageId { get; set; }


		public Guid SubscriptionId { get; set; }
		public Subscription Subscription { get; set; }

		[NotMapped]
		public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);


		[NotMapped]
		public DateTimeOffset CreationDate { get; set; }

		/// <summary>
		/// The getter converts any offset to UTC, so 10:00 at -03:00 is stored as 13:00; the setter
		/// reads the column back with a zero offset.
		/// </summary>
		public DateTime CreationDateUtc
		{
			get => CreationDate.UtcDateTime;
			set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
		}

		[NotMapped]
		public DateTimeOffset UpdateDate { get; set; }

		public DateTime UpdateDateUtc
		{
			get => UpdateDate.UtcDateTime;
			set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
		}


		public Guid CreatedById { get; set; }

		public Agent CreatedBy { get; set; }


	}



}
