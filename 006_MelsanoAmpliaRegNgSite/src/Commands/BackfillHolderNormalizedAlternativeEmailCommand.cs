/*
 * Walks every Holder row whose alternative email address is not null and assigns that address back
 * to itself. Saving follows the BatchCommand default, since the save strategy is never set here.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Commands;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("backfill-holder-normalized-alternative-email", "Backfills Holder.NormalizedAlternativeEmailAddress for all existing rows where alternative email address is not null. Optional args: --batchsize X --logfrequency Y")]
public class BackfillHolderNormalizedAlternativeEmailCommand: BatchCommand<Holder>
{
    public BackfillHolderNormalizedAlternativeEmailCommand(AppDbContext dbContext)
        : base(dbContext)
    { }

    protected override IQueryable<Holder> GetQuery() =>
        DbContext.Holders.Where(h => h.AlternativeEmailAddress != null);

    protected override async Task RunEntryAsync(Holder entity)
    {
        // The value written is the one just read, so any change to the row comes only from what
        // this assignment triggers on Holder.
        entity.AlternativeEmailAddress = entity.AlternativeEmailAddress;
    }
}
