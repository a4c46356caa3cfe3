/*
 * Gives data access for FortFace sessions, which combines AppDbContext queries with blob storage
 * for session payloads. AddAsync only stages a new session in the context; saving is left to the
 * caller. The liveness lookups load a bio session's FortFaceSessions collection at most once and
 * then filter in memory. Face quality checks are picked oldest-first from images that have no
 * self-match level yet.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FortFace
{
    public class FortFaceRepository
    {
        private AppDbContext dbContext;
        private BioDataStorage bioDataStorage;

        public FortFaceRepository(AppDbContext dbContext, BioDataStorage bioDataStorage)
        {
            this.dbContext = dbContext;
            this.bioDataStorage = bioDataStorage;
        }

        public async Task AddAsync(FortFaceSession session)
        {
            await dbContext.FortFaceSessions.AddAsync(session);
        }

        public async Task LoadAllSessionsAsync(BioSession bioSession)
        {
            // Loading is skipped whenever the collection is already non-null, so a collection
            // filled earlier is used as it stands and not reloaded.
            if (bioSession.FortFaceSessions == null)
            {
                await dbContext.Entry(bioSession).Collection(s => s.FortFaceSessions).LoadAsync();
            }
        }

        public async Task<List<FortFaceSession>> GetFortFaceLivenessSessionsAsync(BioSession bioSession)
        {
            await LoadAllSessionsAsync(bioSession);
            // Filters in memory over the loaded collection; the null-forgiving operator relies on
            // the load above having filled it.
            return bioSession.FortFaceSessions!.FindAll(fs => fs.Action == FortFaceActions.Liveness);
        }

        public async Task<FortFaceSession?> GetLastFortFaceLivenessSessionAsync(BioSession bioSession, bool onlySuccessfull)
        {
            var sessions = await GetFortFaceLivenessSessionsAsync(bioSession);
            // Sorts newest first, then filters. With onlySuccessfull, a session passes when
            // Success is true and FaceSelfMatchSuccess is true or null, so a session with Success
            // true and no self-match result still counts. Returns null when nothing matches.
            return sessions
                .OrderByDescending(fts => fts.DateStarted)
                .Where(fts => onlySuccessfull ? fts.Success && fts.FaceSelfMatchSuccess != false : true)
                .FirstOrDefault();
        }

        public async Task<FortFaceSession?> GetSessionByIdAsync(Guid id)
        {
            // The owning BioSession is included so callers can follow it without another query;
            // returns null for an unknown id.
            return await dbContext.FortFaceSessions
                .Include(ffs => ffs.BioSession)
                .Where(ffs => ffs.Id == id)
                .FirstOrDefaultAsync();
        }

        public async Task<T?> GetSessionDataAsync<T>(FortFaceSession session)
        {
            // The payload lives outside the database, in the FortFaceSessions blob folder keyed by
            // the session id, and is read back as JSON into T.
            return await bioDataStorage.GetAsJsonAsync<T>(BlobStorageFolders.FortFaceSessions, session.Id);
        }

        /// <summary>
        /// The oldest face image of the subscription's subjects that has neither self match level
        /// yet (the quality check job sets one of them).
        /// </summary>
        public Task<BioSubjectFaceImage?> GetNextPendingFaceQualityCheckAsync(Guid subscriptionId)
        {
            // The subscription filter goes through the Subject navigation, and ascending
            // DateCreatedUtc with FirstOrDefault returns the single oldest match or null.
            return dbContext.BioSubjectFaceImages
                .Where(fi => fi.Subject.SubscriptionId == subscriptionId && fi.SelfMatchLevel == null && fi.LowQualitySelfMatchLevel == null)
                .OrderBy(fi => fi.DateCreatedUtc)
                .FirstOrDefaultAsync();
        }
    }
}
