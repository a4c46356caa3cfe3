/*
 * Reads and creates Meeting entities through the shared AppDbContext. Single-id lookup loads the
 * meeting's Document and that document's Subscription, while lookups by document id return meeting
 * rows only. CreateAsync only adds the meeting to the context, leaving the save to the caller.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class MeetingRepository(
  AppDbContext dbContext,
  ExceptionBuilder exception
)
{
  private readonly AppDbContext dbContext = dbContext;
  private readonly ExceptionBuilder exception = exception;

  public async Task<Meeting?> SelectByIdAsync(Guid id, bool ignoreFilters = false, bool throwIfNotFound = true)
  {
    var query = dbContext.Meetings.Where(m => m.Id == id);

    // Bypasses the context's global query filters so rows they would hide can still be found.
    if (ignoreFilters)
      query = query.IgnoreQueryFilters();

    var entity = await query
      .Include(m => m.Document)
      .ThenInclude(d => d.Subscription).FirstOrDefaultAsync();

    // With throwIfNotFound false the caller gets null instead of the MeetingNotFound API error.
    if (entity == null && throwIfNotFound)
      throw exception.Api(ErrorCodes.MeetingNotFound);

    return entity;
  }


  public async Task<List<Meeting>> SelectByDocumentIdAsync(Guid documentId)
  {
    // Only meetings flagged HasRecording, newest first.
    var list = await dbContext.Meetings
      .Where(m => m.DocumentId == documentId && m.HasRecording)
      .OrderByDescending(m => m.DateUtc)
      .ToListAsync();

    return list;
  }

  public async Task<Meeting> CreateAsync(Guid documentId, string externalMeetingId, DateTimeOffset? date = default)
  {
    // Date falls back to the current local time with its offset when none is given. Nothing is
    // saved here, so the caller must save the context.
    var meeting = new Meeting
    {
      Id = Guid.NewGuid(),
      Date = date ?? DateTimeOffset.Now,
      DocumentId = documentId,
      ExternalMeetingId = externalMeetingId
    };

    await dbContext.AddAsync(meeting);

    return meeting;
  }

  public async Task<List<Meeting>> SelectByIdsAsync(List<Guid> ids)
  {
    return await dbContext.Meetings.Include(m => m.Document).Where(m => ids.Contains(m.Id)).ToListAsync();
  }

  public async Task<List<Meeting>> SelectByDocumentIdsAsync(List<Guid> ids)
  {
    // Unlike SelectByIdsAsync, Document is not loaded, and unlike SelectByDocumentIdAsync,
    // meetings without a recording are included.
    return await dbContext.Meetings.Where(m => ids.Contains(m.DocumentId)).ToListAsync();
  }
}
