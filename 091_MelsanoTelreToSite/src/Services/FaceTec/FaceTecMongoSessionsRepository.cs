/*
 * Reads and stages FaceTecMongoSession rows through an EF Core context, with every query scoped to
 * one subscription id. Migration callers can pick unmigrated sessions (MigratedAttemptId null) for
 * a call data path and then load all sessions of one subject across several paths. Order follows
 * the MongoIdStr string; when it holds ObjectId.ToString() hex text, string order matches ObjectId
 * order, which begins with a creation timestamp.
 */
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec
{
    public class FaceTecMongoSessionsRepository
    {
        private AppDbContext ctv;

        public FaceTecMongoSessionsRepository(AppDbContext dbContext)
        {
            ctv = dbContext;
        }

        /// <summary>
        /// Returns the latest FaceTec session with the given subscription id and by the order of mongoId
        /// </summary>
        /// <param name="subId"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<FaceTecMongoSession> GetLatestKnownMongoSessionAsync(Guid subId, CancellationToken ct = default)
        {
            // Descending order puts the highest id first, and the result is null when the
            // subscription has no sessions.
            return await ctv.FaceTecMongoSessions
                .Where(ms => ms.SubscriptionId == subId)
                .OrderByDescending(ms => ms.MongoIdStr)
                .FirstOrDefaultAsync(ct);
        }

        public async Task<FaceTecMongoSession> GetMongoSessionAsync(Guid subId, ObjectId id, CancellationToken ct = default)
        {
            // The id is matched by its string form, so stored values must use the same text as
            // ObjectId.ToString().
            var mongoSession = await ctv.FaceTecMongoSessions
                .Where(ms => ms.SubscriptionId == subId && ms.MongoIdStr == id.ToString())
                .FirstOrDefaultAsync(ct);

            return mongoSession;
        }

        public async Task<List<FaceTecMongoSession>> AddMongoSessionsAsync(List<FaceTecMongoSession> mongoSessions, CancellationToken ct = default)
        {
            // AddRangeAsync only marks the entities as Added, and nothing is written until
            // SaveChanges runs on this context. The same list instance is returned.
            await ctv.AddRangeAsync(mongoSessions, ct);
            return mongoSessions;
        }

        public async Task<FaceTecMongoSession> GetNextMongoSessionToMigrateAsync(Guid subId, string callDataPath, CancellationToken ct = default)
        {
            // Ascending order yields the oldest unmigrated session for this path, or null once all
            // are migrated.
            return await ctv.FaceTecMongoSessions
                .Where(ms => ms.SubscriptionId == subId
                          && ms.MigratedAttemptId == null
                          && ms.CallDataPath == callDataPath)
                .OrderBy(ms => ms.MongoIdStr)
                .FirstOrDefaultAsync(ct);
        }

        /// <summary>
        /// Returns N amount of subject identifier from a given collection type, and a given subscription id
        /// Ex.: S-3df925203a63bc58040c2ac7ca35b3e8b7297a13c03605284ae2781c8337ea17
        /// </summary>
        /// <param name="subId"></param>
        /// <param name="amount"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<List<string>> GetNextSubjectsToMigrateAsync(Guid subId, string callDataPath, int amount, CancellationToken ct = default)
        {
            // This query lists the newest sessions first, unlike the single-session query. It has
            // no Distinct, so a ref id with several unmigrated sessions can repeat, and an amount
            // of 0 gives an empty list.
            return await ctv.FaceTecMongoSessions
                .Where(ms => ms.SubscriptionId == subId
                          && ms.MigratedAttemptId == null
                          && ms.CallDataPath == callDataPath)
                .OrderByDescending(ms => ms.MongoIdStr)
                .Select(g => g.ExternalDatabaseRefId)
                .Take(amount)
                .ToListAsync(ct);
        }

        public async Task<List<FaceTecMongoSession>> GetMongoSessionsByExternalDatabaseRefIdAsync(Guid subId, string externalDatabaseRefId, List<string> callDataPath, CancellationToken ct = default)
        {
            // Contains on the path list becomes an IN filter, so an empty list matches nothing.
            var mongoSessions = await ctv.FaceTecMongoSessions
                .Where(ms => ms.SubscriptionId == subId
                          && ms.ExternalDatabaseRefId == externalDatabaseRefId
                          && callDataPath.Contains(ms.CallDataPath))
                .OrderBy(ms => ms.MongoIdStr)
                .ToListAsync(ct);

            return mongoSessions;
        }
    }
}
