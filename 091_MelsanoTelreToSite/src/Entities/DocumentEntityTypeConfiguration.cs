using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Melsano.TelreTo.Site.Entities
{
	/// <summary>
	/// Database configuration of the Document entity.
	/// </summary>
	public class DocumentEntityTypeConfiguration : IEntityTypeConfiguration<Document>
	{
		/// <summary>
		/// Configures the indexes of the Document table.
		/// </summary>
		public void Configure(EntityTypeBuilder<Document> builder)
		{
			// DateCreatedUtc is the mapped column, so indexes must name it rather than the
			// unmapped DateCreated. The composite index serves queries that filter by subscription
			// and then range over or order by creation date.
			builder.HasIndex(d => new { d.DateCreatedUtc });
			builder.HasIndex(d => new { d.SubscriptionId });
			builder.HasIndex(d => new { d.SubscriptionId, d.DateCreatedUtc });
		}
	}
}
