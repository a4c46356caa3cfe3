/*
 * Keeps one assignment row per external user, recording the meeting and document that user was
 * last linked to. CreateOrUpdateAsync looks the user up by ExternalUserId, inserts a row when none
 * exists, overwrites its fields, and saves at once, while ListOrderedAsync returns all rows sorted
 * by DateUtc.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class MeetingExternalUserAssignmentRepository(
  AppDbContext dbContext
)
{
  private readonly AppDbContext dbContext = dbContext;

  public async Task<List<MeetingExternalUserAssignment>> ListOrderedAsync()
  {
    var assignments = await dbContext.MeetingExternalUserAssignments.OrderBy(a => a.DateUtc).ToListAsync();

    return assignments;
  }
  public async Task CreateOrUpdateAsync(string externalUserId, string externalMeetingId, Guid documentId)
  {
    var assignment = await dbContext
      .MeetingExternalUserAssignments
      .FirstOrDefaultAsync(a => a.ExternalUserId == externalUserId);

    if (assignment == null)
    {
      assignment = new MeetingExternalUserAssignment
      {
        Id = Guid.NewGuid(),
        ExternalUserId = externalUserId
      };
      // The new row gets a fresh Guid, and the field assignments below then apply to new and
      // existing rows alike.
      await dbContext.AddAsync(assignment);
    }

    assignment.DocumentId = documentId;
    assignment.ExternalMeetingId = externalMeetingId;
    assignment.Date = DateTimeOffset.Now;

    // Saves immediately, which also commits any other pending changes in the same context.
    await dbContext.SaveChangesAsync();
  }
}
