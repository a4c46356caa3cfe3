using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// An identifier for a document, unique in a subscription.
	/// </summary>
	public class DocumentKey
	{
		/// <summary>
		/// Key ID.
		/// </summary>
		[Key]
		public Guid Id { get; set; }

		/// <summary>
		/// ID of the subscription that this document belongs to.
		/// </summary>
		public Guid SubscriptionId { get; set; }
		/// <summary>
		/// Subscription that this document belongs to.
		/// </summary>
		public Subscription Subscription { get; set; }

		/// <summary>
		/// Associated subscription specifier.
		/// </summary>
		[NotMapped]
		public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

		/// <summary>
		/// The value of the key.
		/// </summary>
		[Required]
		[MaxLength(32)]
		public string Value { get; set; }

		/// <summary>
		/// ID of the document associated with this key, if this pair does not represent a key mapping only.
		/// </summary>
		public Guid? DocumentId { get; set; }
		/// <summary>
		/// Document associated with this key, if this pair does not represent a key mapping only.
		/// </summary>
		public Document Document { get; set; }

		/// <summary>
		/// UTC date this document key was created, serialized as a Unix timestamp.
		/// </summary>
		[NotMapped]
		public DateTimeOffset DateCreated { get; set; }

		/// <summary>
		/// UTC date this document key was created.
		/// </summary>
		public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

		/// <summary>
		/// Flag indicating whether this instance has an associated document or not.
		/// </summary>
		[NotMapped]
		public bool HasDocument => DocumentId.HasValue;

		/// <summary>
		/// Collection of metadata that will be applied to the document once signed, if any.
		/// </summary>
		public List<DocumentKeyProvisionalMetadata> ProvisionalMetadata { get; set; }

		/// <summary>
		/// Creates a new DocumentKey instance.
		/// </summary>
		/// <param name="subscriptionId">ID of the subscription to which the key belongs to.</param>
		/// <param name="key">The text representation of the key.</param>
		public static DocumentKey Create(Guid subscriptionId, string key) => new DocumentKey {
			Id = Util.NewId(),
			Value = key,
			SubscriptionId = subscriptionId,
			DateCreated = DateTimeOffset.Now
		};
	}
}
