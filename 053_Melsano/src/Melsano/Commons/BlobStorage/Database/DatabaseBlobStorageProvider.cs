/*
 * Stores blobs as rows in a relational database through Entity Framework, keeping each blob's
 * metadata record apart from its byte content so metadata can be read or changed without loading
 * the bytes. Every read runs without change tracking, and writes attach only the rows they touch,
 * often key-only content stubs, before saving. The change tracker is cleared in a finally block
 * after each write, so a failed save leaves nothing pending for the next call on the same context.
 * Segmented uploads keep their parts in separate rows under an upload row, then join them and
 * store the result through PutAsync. Soft delete decides whether a replaced or deleted blob's
 * record is flagged or removed with its content.
 */
using System.Data;

using JetBrains.Annotations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Melsano.Commons.BlobStorage.Database.Entities;

namespace Melsano.Commons.BlobStorage.Database;

[UsedImplicitly]
internal class DatabaseBlobStorageProvider
	: IBlobStorageManagedProvider
{
	public const string ProviderType = "Database";
	
	private readonly BlobStorageDbContext dbContext;
	private readonly IOptions<DatabaseBlobStorageOptions> options;
	private readonly ILogger<DatabaseBlobStorageProvider> logger;
	private readonly IBlobStorageResourceManager resourceManager;

	public DatabaseBlobStorageProvider(BlobStorageDbContext dbContext,
		IOptions<DatabaseBlobStorageOptions> options, ILogger<DatabaseBlobStorageProvider> logger,
		IBlobStorageResourceManager resourceManager)
	{
		this.dbContext = dbContext;
		this.options = options;
		this.logger = logger;
		this.resourceManager = resourceManager;
	}

	/// <summary>
	/// Fixed segment size of 2,097,152 bytes (2 MiB).
	/// </summary>
	public int SegmentLength => 2 * 1024 * 1024;
	public bool CanPut => true;

	// Managed operations

	public async Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName)
	{
		checkParameters(destFolder, destName);

		// Content is included because its bytes are duplicated into a new content row, so source
		// and destination never share one.
		BlobRecord sourceBlob = await getRequiredBlobAsync(sourceFolder, sourceName, includeContent: true);
		BlobRecord? destBlob = await getBlobAsync(destFolder, destName);
		try
		{
			var newContent = new BlobContent { Value = sourceBlob.Content.Value };
			dbContext.Contents.Add(newContent);
			// With soft delete on, an existing destination is flagged deleted and a new record is
			// created; with it off, the existing record is kept and only its content row is
			// swapped.
			if (destBlob == null || options.Value.SoftDeleteEnabled)
			{
				if (destBlob != null)
				{
					// There is already a blob with the given name: soft-delete it so that we can create a new blob
					attach(destBlob);
					destBlob.DateDeleted = DateTimeOffset.Now;
					destBlob = null;
				}
				destBlob = new BlobRecord
				{
					Folder = normalizeFolder(destFolder),
					Name = destName,
					Content = newContent,
					DateCreated = DateTimeOffset.Now,
				};
				dbContext.Records.Add(destBlob);
			}
			else
			{
				// There is already a blob with the given name: replace its contents
				BlobContent destOldContent = attach(new BlobContent { Id = destBlob.ContentId });
				attach(destBlob);
				destBlob.Content = newContent;
				dbContext.Contents.Remove(destOldContent);
			}
			// Metadata is taken from the source, so the copy keeps the source's modification date
			// rather than the copy time.
			destBlob.DateModified = sourceBlob.DateModified;
			destBlob.Digest = sourceBlob.Digest;
			destBlob.Length = sourceBlob.Length;
			await dbContext.SaveChangesAsync();
		}
		finally
		{
			clearTrackedChanges();
		}
	}

	public Task DeleteAsync(string folder, string blobName) => deleteAsync(folder, blobName, true);
	public Task DeleteIfExistsAsync(string folder, string blobName) => deleteAsync(folder, blobName, false);
	private async Task deleteAsync(string folder, string blobName, bool throwIfNotExists)
	{
		// Both public delete methods share this path; only the lookup decides whether a missing
		// blob throws or does nothing.
		BlobRecord? b = throwIfNotExists
			? await getRequiredBlobAsync(folder, blobName)
			: await getBlobAsync(folder, blobName);
		if (b != null)
		{
			try
			{
				attach(b);
				if (options.Value.SoftDeleteEnabled)
				{
					b.DateDeleted = DateTimeOffset.Now;
				}
				else
				{
					dbContext.Records.Remove(b);
					// Hard delete removes the record and its content in one save.
					dbContext.Contents.Remove(attach(new BlobContent { Id = b.ContentId }));
				}
				await dbContext.SaveChangesAsync();
			}
			finally
			{
				clearTrackedChanges();
			}
		}
	}

	public async Task<bool> ExistsAsync(string folder, string blobName)
	{
		return (await getBlobAsync(folder, blobName)) != null;
	}

	public async Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName)
	{
		BlobRecord b = await getRequiredBlobAsync(folder, blobName);
		// Folder and name are returned as the caller passed them, not in normalized form.
		return new BlobInfo(folder, blobName, b.Length, b.Digest);

	}

	public async Task<List<BlobBasicInfo>> ListFolderAsync(string folder)
	{
		// Soft-deleted records are excluded and results are sorted by name.
		List<BlobRecord> recs = await dbContext.Records.AsNoTracking()
			.Where(b => b.DateDeletedUtc == null && b.Folder == normalizeFolder(folder))
			.OrderBy(b => b.Name)
			.ToListAsync();
		return recs.ConvertAll<BlobBasicInfo>(b => new BlobInfo(b.Folder, b.Name, b.Length, b.Digest));
	}

	public async Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName)
	{
		checkParameters(destFolder, destName);

		BlobRecord sourceBlob = await getRequiredBlobAsync(sourceFolder, sourceName);
		BlobRecord? destBlob = await getBlobAsync(destFolder, destName);
		try
		{
			// If no previous destination blob (or not found because soft-deleted), do the move
			if (destBlob == null)
			{
				await renameAsync(sourceBlob, destFolder, destName);
				return;
			}
			// Destination blob exists as "active": delete it + (MUY IMPORTANTE: borrar blob primero!) rename blob
			if (!options.Value.SoftDeleteEnabled)
			{
				// No soft delete: remove record+contents
				dbContext.Records.Remove(attach(destBlob));
				dbContext.Contents.Remove(attach(new BlobContent { Id = destBlob.ContentId }));
				await renameAsync(sourceBlob, destFolder, destName);
				return;
			}
			// Soft delete enabled: soft delete target blob and move record
			IDbContextTransaction transaction = await dbContext.Database.BeginTransactionAsync();
			using (transaction)
			{
				attach(destBlob);
				destBlob.DateDeleted = DateTimeOffset.Now;
				await dbContext.SaveChangesAsync();
				await renameAsync(sourceBlob, destFolder, destName);
				await transaction.CommitAsync();
			}
		}
		finally
		{
			clearTrackedChanges();
		}
	}

	/// <summary>
	/// The source record is moved rather than copied, so its content row and creation date stay
	/// with it.
	/// </summary>
	private async Task renameAsync(BlobRecord blob, string folder, string name)
	{
		attach(blob);
		blob.Folder = normalizeFolder(folder);
		blob.Name = name;
		await dbContext.SaveChangesAsync();
	}

	public async Task<Stream?> OpenReadAsync(string folder, string blobName)
	{
		BlobRecord b = await getRequiredBlobAsync(folder, blobName, true);
		// The whole blob is read into memory; the returned stream wraps that array.
		return new MemoryStream(b.Content.Value);
	}

	public async Task<Stream?> OpenReadIfExistsAsync(string folder, string blobName)
	{
		BlobRecord? b = await getBlobAsync(folder, blobName, true);
		return b != null ? new MemoryStream(b.Content.Value) : null;
	}

#pragma warning disable CA1859
	public async Task<Stream> OpenWriteAsync(string folder, string blobName)
#pragma warning restore CA1859
	{
		checkParameters(folder, blobName);
		// Writing is delegated to BlobOutputStream with this provider and the resource manager.
		return await BlobOutputStream.CreateAsync(this, resourceManager, folder, blobName);
	}

	public async Task PutAsync(string folder, string blobName, Stream stream)
	{
		checkParameters(folder, blobName);
		(byte[] content, string digest) = await readStreamAsync(stream);
		try
		{
			var newContent = new BlobContent { Value = content };
			// A new content row is always created; an existing blob is pointed at it and its old
			// content row is deleted through a key-only stub.
			dbContext.Contents.Add(newContent);

			BlobRecord? b = await getBlobAsync(folder, blobName);
			if (b == null)
			{
				b = new BlobRecord
				{
					Folder = normalizeFolder(folder),
					Name = blobName,
					Content = newContent,
					DateCreated = DateTimeOffset.Now,
				};
				dbContext.Records.Add(b);
			}
			else
			{
				// Blob already exists: delete its content and set new content
				BlobContent existingContent = attach(new BlobContent { Id = b.ContentId });
				attach(b);
				b.Content = newContent;
				dbContext.Contents.Remove(existingContent);
			}
			b.Digest = digest;
			b.Length = content.Length;
			b.DateModified = DateTimeOffset.Now;
			await dbContext.SaveChangesAsync();
		}
		finally
		{
			clearTrackedChanges();
		}
	}

	// Segmented operations
	
	public async Task<string> StartSegmentedUploadAsync(string folder, string blobName)
	{
		checkParameters(folder, blobName);

		var upload = new SegmentedUpload
		{
			Expiration = DateTimeOffset.Now + options.Value.SegmentedUploadTimeout,
			Folder = folder,
			Name = blobName,
		};
		try
		{
			dbContext.Uploads.Add(upload);
			await dbContext.SaveChangesAsync();
		}
		finally
		{
			clearTrackedChanges();
		}
		// Users of this provider don't need to know the exact nature of this ticket
		return new SegmentedUploadSession
		{
			UploadId = upload.Id,
			Expiration = upload.Expiration,
		}.Serialize();
	}

	public async Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
	{
		// The ticket is rejected if the expiration it carries has passed.
		SegmentedUploadSession session = SegmentedUploadSession.DeserializeAndCheck(ticket);
		SegmentedUpload upload = await getSegmentedUploadAsync(session.UploadId);
		return (upload.Folder, upload.Name);
	}

	public async Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[]? segmentMD5)
	{
		SegmentedUploadSession session = SegmentedUploadSession.DeserializeAndCheck(ticket);
		(byte[] content, string digest) = await readStreamAsync(segmentStream);
		if (segmentMD5 != null)
		{
			// Caller has specified a segment hash to compare: check
			var expectedDigest = BlobUtil.ConvertToHexString(segmentMD5); 
			if (digest != expectedDigest)
			{
				throw new BlobCorruptedSegmentException($"The given segment is corrupt (expected digest: {expectedDigest}, actual: {digest})", null);
			}
		}
		var segment = new BlobSegment
		{
			UploadId = session.UploadId,
			Number = segmentNumber,
			Content = content,
		};
		try
		{
			dbContext.Segments.Add(segment);
			await dbContext.SaveChangesAsync();
		}
		finally
		{
			clearTrackedChanges();
		}
		// Convert the segment's PK to string: users of this provider don't need to know the exact type
		return segment.Id.ToString();
	}

	public async Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
	{
		SegmentedUploadSession session = SegmentedUploadSession.DeserializeAndCheck(ticket);
		List<BlobSegment> segments = await dbContext.Segments.AsNoTracking()
			.Where(s => s.UploadId == session.UploadId)
			.OrderBy(s => s.Number)
			.ToListAsync();
		if (segments.Count != segmentCount)
		{
			throw new InvalidOperationException($"Cannot complete the {segmentCount}-segment upload because only {segments.Count} segments have been received");
		}
		await completeSegmentedUploadAsync(session, segments);
	}

	public async Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
	{
		SegmentedUploadSession session = SegmentedUploadSession.DeserializeAndCheck(ticket);
		// Any id that is not an integer throws before the database is queried.
		var parsedSegmentIds = segmentIds
			.Select(sid => int.TryParse(sid, out int idNum) ? idNum : throw new ArgumentException("Invalid segment ID: '" + sid + "'"))
			.ToList();
		Dictionary<int, BlobSegment> segmentsById = await dbContext.Segments.AsNoTracking()
			.Where(s => s.UploadId == session.UploadId && parsedSegmentIds.Contains(s.Id))
			.ToDictionaryAsync(s => s.Id);
		// The caller's id order, not the segment numbers, sets the order of the joined content.
		var segments = parsedSegmentIds.ConvertAll(id =>
			segmentsById.TryGetValue(id, out BlobSegment? s) ? s :
				throw new InvalidOperationException($"Segment not found: {id} (hint: perhaps this upload has already been completed)"));
		await completeSegmentedUploadAsync(session, segments);
	}
	
	private async Task completeSegmentedUploadAsync(SegmentedUploadSession session, List<BlobSegment> segments)
	{
		SegmentedUpload upload = await getSegmentedUploadAsync(session.UploadId);
		using var buffer = new MemoryStream();
		// All segments are concatenated into one in-memory buffer.
		foreach (BlobSegment s in segments)
		{
			buffer.Write(s.Content);
		}
		// Put bytes as output stream, using put (not blob copy) and then delete upload data and segments
		// (this will delete segments through cascade)
		try
		{
			attach(upload);
			// The removal is only tracked here; PutAsync's SaveChangesAsync writes it in the same
			// save as the new blob.
			dbContext.Uploads.Remove(upload);
			// Writing left the position at the end; without rewinding, PutAsync would read an
			// empty stream.
			buffer.Seek(0, SeekOrigin.Begin);
			// The folder and name stored at upload start are checked and normalized again by
			// PutAsync.
			await PutAsync(upload.Folder, upload.Name, buffer);
		}
		finally
		{
			clearTrackedChanges();
		}
	}
	
	private async Task<SegmentedUpload> getSegmentedUploadAsync(int id)
	{
		return await dbContext.Uploads.AsNoTracking().FirstOrDefaultAsync(u => u.Id == id)
			?? throw new InvalidOperationException($"Upload session not found: {id} (hint: perhaps this upload has already been completed)");
	}

	// Initialization and maintenance

	public Task InitializeAsync()
	{
		// Applies any pending migrations to create or update the schema.
		return dbContext.Database.MigrateAsync();
	}

	public Task CleanupAsync(CancellationToken ct)
	{
		return dbContext.CleanupAsync(ct);
	}

	// Internal methods
	
	private async Task<BlobRecord?> getBlobAsync(string folder, string blobName, bool includeContent = false)
	{
		IQueryable<BlobRecord> q = dbContext.Records.AsNoTracking();
		if (includeContent)
			q = q.Include(b => b.Content);
		// Soft-deleted records never match; the folder is normalized before comparing, the name is
		// matched exactly.
		BlobRecord? b = await q.FirstOrDefaultAsync(b =>
			b.DateDeletedUtc == null
			&& b.Folder == normalizeFolder(folder)
			&& b.Name == blobName
		);
		return b;
	}

	private async Task<BlobRecord> getRequiredBlobAsync(string folder, string blobName, bool includeContent = false)
	{
		return await getBlobAsync(folder, blobName, includeContent)
			?? throw new BlobNotFoundException("Blob not found: " + folder + "/" + blobName, null);
	}

	private static async Task<(byte[] Content, string Digest)> readStreamAsync(Stream stream)
	{
		using var buffer = new MemoryStream();
		// Compute the digest
		string digest = (await BlobUtil.CopyToAndComputeDigestAsync(stream, buffer)).Checksum;
		return (buffer.ToArray(), digest);
	}

	/// <summary>
	/// The attach overloads start tracking rows loaded without tracking, so property changes made
	/// afterwards are written on the next save.
	/// </summary>
	private BlobRecord attach(BlobRecord blob)
	{
		dbContext.Records.Attach(blob);
		return blob;
	}

	private BlobContent attach(BlobContent blobContent)
	{
		dbContext.Contents.Attach(blobContent);
		return blobContent;
	}

	private SegmentedUpload attach(SegmentedUpload upload)
	{
		dbContext.Uploads.Attach(upload);
		return upload;
	}

	private void clearTrackedChanges()
	{
		// Clear all in-memory changes after any operation that has finished
		dbContext.ChangeTracker.Clear();
	}

	private static void checkParameters(string folder, string blobName)
	{
		if (folder == null)
			throw new ArgumentNullException(nameof(folder));
		if (blobName == null)
			throw new ArgumentNullException(nameof(blobName));
		// Ponemos una validación de longitud restrictiva centralizada aquí para que sea igual para todos los proveedores
		string normFolder = normalizeFolder(folder);
		// Length is measured after normalization, so "  Docs " counts as "docs", 4 characters.
		if (normFolder.Length > 128)
			throw new ArgumentException(
				$"Blob folder name must have at most {128} characters after normalization (given: {normFolder.Length} characters -- '{normFolder}')", nameof(folder));
		if (blobName.Length > 256)
			throw new ArgumentException(
				$"Blob name must have at most {256} characters (given: {blobName.Length} characters -- '{blobName}')", nameof(blobName));

		// We don't check for invalid characters: we've already done that in the service layer
	}

	private static string normalizeFolder(string folder)
	{
		// Trimming and lowercasing make "Images " and "images" the same folder.
		return folder?.Trim().ToLowerInvariant()!;
	}
	
	// Session data for segmented uploads
	// Implemented as a JSON message that can be used as a ticket
	
	private class SegmentedUploadSession
	{
		/// <summary>
		/// Upload Id (PK) in the database
		/// </summary>
		[JsonProperty("uid")]
		public int UploadId { get; set; }
		[JsonProperty("exp")]
		public DateTimeOffset Expiration { get; set; }

		public string Serialize() => JsonConvert.SerializeObject(this);
		public static SegmentedUploadSession Deserialize(string s) => JsonConvert.DeserializeObject<SegmentedUploadSession>(s)!;
		public static SegmentedUploadSession DeserializeAndCheck(string s) => JsonConvert.DeserializeObject<SegmentedUploadSession>(s)!.EnsureNotExpired();

		public SegmentedUploadSession EnsureNotExpired()
		{
			// The check is against the current local time, and a ticket expires at exactly its
			// expiration instant.
			if (DateTimeOffset.Now >= Expiration)
				throw new BlobInvalidUploadTicketException($"The given upload ticket has expired on {Expiration}", null);
			return this;
		}
	}

	// IDisposable implementation
	
	public void Dispose()
	{
		// The provider owns its context, which the factory creates for it alone.
		dbContext.Dispose();
	}
}
