/*
 * Exposes only the timestamp tier and provider tables of the database context.
 */
using Melsano.TelreTo.Site.Entities;

using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Entities;

public interface IAppDbContext
{
    DbSet<TimestampTier> TimestampTiers { get; set; }
    DbSet<TimestampProvider> TimestampProviders { get; set; }
}
