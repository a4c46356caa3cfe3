/*
 * Opens read-only zip archives, shares them between concurrent callers, and selects batch entries
 * for processing. ArchiveSource turns a stream factory into a ZipArchive. ArchivePool hands these
 * archives out, reuses the ones callers return, and creates new ones through its factory. The
 * query helpers read a batch's state code and run generation and page through entry ids whose
 * DateProcessedUtc is still default. They also find entries that another entry for the same
 * subject outranks.
 */
using System.Collections.Concurrent;
using System.IO.Enumeration;
using System.Linq.Expressions;
using System.Threading.Channels;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.Management;
using Melsano.Commons.BlobStorage.Writes;
using Melsano.Pki;
using Melsano.TelreTo.Api.EnrollmentBatches;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.BatchProcessing;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Models.EnrollmentBatches;
using Melsano.TelreTo.Site.Photos;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Spa;
using Spa.Attributes;
using ArgumentValidationException = Melsano.Commons.BlobStorage.Validation.ArgumentValidationException;
using CsvHelper;
using CsvHelper.Configuration;
using System.IO.Compression;
using Microsoft.AspNetCore.Http;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

public partial class BioEnrollmentBatchService
{
    private sealed class ArchiveSource(Func<Task<Stream>> openStream, TempFileReference? tempFile) : IDisposable
    {
        public async Task<ZipArchive> OpenAsync()
        {
            var stream = await openStream();
            // With leaveOpen false, disposing the archive also closes the stream returned by
            // openStream.
            return new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: false);
        }

        /// <summary>
        /// Only the temp file is released here; archives opened by OpenAsync are disposed by
        /// whoever holds them, such as an ArchivePool.
        /// </summary>
        public void Dispose() => tempFile?.Dispose();
    }

    private sealed class ArchivePool(Func<Task<ZipArchive>> factory) : IDisposable
    {
        /// <summary>
        /// idle holds archives free for reuse, while all records every archive the factory created
        /// so Dispose can reach ones that were never returned.
        /// </summary>
        readonly ConcurrentBag<ZipArchive> idle = [];
        readonly List<ZipArchive> all = [];

        public async Task<ZipArchive> TakeAsync()
        {
            if (idle.TryTake(out var archive))
            {
                return archive;
            }

            // The factory call runs outside the lock, so several callers that find idle empty may
            // each create an archive at the same time.
            archive = await factory();
            lock (all)
            {
                all.Add(archive);
            }

            return archive;
        }

        public void Return(ZipArchive archive)
            => idle.Add(archive);

        /// <summary>
        /// Disposes every created archive, whether idle or still taken; idle keeps references to
        /// them afterwards.
        /// </summary>
        public void Dispose()
        {
            lock (all)
            {
                foreach (var archive in all)
                {
                    archive.Dispose();
                }
                all.Clear();
            }
        }
    }

    /// <summary>
    /// Returns null if the batch is missing.
    /// </summary>
    private async Task<(string StateCode, int RunGeneration)?> GetBatchForJob(Guid batchId, CancellationToken ct)
    {
        // The projection reads only StateCode and RunGeneration, and no entity is tracked.
        var batch = await dbContext.BioEnrollmentBatches
            .AsNoTracking()
            .Where(b => b.Id == batchId)
            .Select(b => new { b.StateCode, b.RunGeneration })
            .FirstOrDefaultAsync(ct);
        if (batch == null)
        {
            return null;
        }
        return (batch.StateCode, batch.RunGeneration);
    }

    /// <summary>
    /// Returns at most bulkSize ids in ascending Id order, without the NextAttemptUtc check that
    /// GetPageQueryableAsync applies.
    /// </summary>
    private async Task<List<Guid>> GetPageBulkAsync(Guid batchId, int bulkSize, CancellationToken ct) =>
        await dbContext.BioEnrollmentBatchEntries
            .AsNoTracking()
            .Where(e => e.BatchId == batchId && e.DateProcessedUtc == default)
            .OrderBy(e => e.Id)
            .Take(bulkSize)
            .Select(e => e.Id)
            .ToListAsync(ct);

    private async Task<List<Guid>> AllQueryAsync(IQueryable<BioEnrollmentBatchEntry> entries, CancellationToken ct) =>
        await entries
            .Where(e =>
                e.DateProcessedUtc == default
                && e.SubjectIdentifier != null
            )
            .Where(e => entries.Any(other =>
                other.Id != e.Id
                && other.SubjectIdentifier == e.SubjectIdentifier
                && (other.DateModifiedUtc > e.DateModifiedUtc
                    || (other.DateModifiedUtc == e.DateModifiedUtc && String.Compare(other.Path, e.Path) > 0)
                    || (other.DateModifiedUtc == e.DateModifiedUtc && String.Compare(other.Path, e.Path) == 0 && other.Id.CompareTo(e.Id) > 0))
            ))
            .Select(e => e.Id)
            .ToListAsync(ct);

    private async Task<List<Guid>> GetPageQueryableAsync(Guid batchId, int pageSize, CancellationToken ct)
    {
        // now is read once so that every round tests NextAttemptUtc against the same instant.
        var now = DateTime.UtcNow;
        var cursor = Guid.Empty;
        var excluded = new List<Guid>();
        var page = null as List<Guid>;
        // Each round asks for up to pageSize ids after cursor and stops when a round is empty or
        // the page is full. With pageSize 3 and only A<B due, round one gives [A,B] and round two
        // gives none.
        do
        {
            var waiting = await dbContext.BioEnrollmentBatchEntries
                .AsNoTracking()
                .Where(e =>
                    e.BatchId == batchId
                    && e.DateProcessedUtc == default
                    && e.NextAttemptUtc <= now
                    && e.Id.CompareTo(cursor) > 0
                    && !excluded.Contains(e.Id)
                )
                .OrderBy(e => e.Id)
                .Take(pageSize)
                .Select(e => e.Id)
                .ToListAsync(ct);

            if (waiting.Count == 0)
            {
                break;
            }

            page ??= [];
            excluded.Clear();
            // After each round, excluded holds only the last id of that round, which is also the
            // new cursor.
            excluded.Add(waiting[^1]);

            foreach (var e in waiting)
            {
                page.Add(e);
                cursor = e;
            }
        }
        while (page.Count < pageSize);

        // page stays null only when the first round found nothing, and that case returns an empty
        // list.
        return page ?? [];
    }
}
