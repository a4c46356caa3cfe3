using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes.FaceTec.Mongo;
using Melsano.TelreTo.Site.Configuration;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
namespace Melsano.TelreTo.Site.Services.FaceTec
{
    /// <summary>
    /// Reads stored sessions from the "Session" collection of the configured database, paging by
    /// ObjectId for migration.
    /// </summary>
    public class FaceTecMongoClient
    {
        private ITimeProvider _timeProvider;
        private MongoClientFactory _clientFactory;

        public FaceTecMongoClient(ITimeProvider timeProvider, MongoClientFactory clientFactory)
        {
            _timeProvider = timeProvider;
            _clientFactory = clientFactory;
        }

        #region MongoId

        /// <summary>
        /// An ObjectId has a Big Endian(see "endianness"): 4-byte timestamp (seconds since Epoch), 5-byte random value, and a 3-byte counter(sequantial)
        /// The following methods are used to set limits of a date filter based on ObjectId, removing the need to create an index on the query field.
        /// </summary>
        public static string GetMongoObjectIdPrefix(DateTimeOffset date)
        {
            // Conversion to UNIX seconds (as integer) and Big Endian conversion
            return BitConverter
                .ToString(AppBitConverter.ToBytesBigEndian((int)date.ToUnixTimeSeconds()))
                .Replace("-", "")
                .ToLowerInvariant();
        }

        /// <summary>
        /// Gets the smallest Mongo ObjectId for a specific date
        /// </summary>
        public static ObjectId GetLowestMongoObjectIdForDate(DateTimeOffset date)
        {
            var timestampPrefix = GetMongoObjectIdPrefix(date);
            // The 8 hex timestamp chars plus 16 zeros make the 24-char id. For example, 10 seconds
            // after the epoch gives 0000000a0000000000000000.
            return ObjectId.Parse(timestampPrefix + "0000000000000000");
        }

        /// <summary>
        /// Gets the highest Mongo ObjectId for a specific date
        /// </summary>
        public static ObjectId GetHighestMongoObjectIdForDate(DateTimeOffset date)
        {
            var timestampPrefix = GetMongoObjectIdPrefix(date);
            // The all-ones tail ranks above every id generated in that same second.
            return ObjectId.Parse(timestampPrefix + "ffffffffffffffff");
        }
        #endregion MongoId

        private IMongoDatabase getDatabase(MongoConfig config)
        {
            var clientData = _clientFactory.GetClient(config.ConnectionUri);
            var database = clientData.GetDatabase(config.DatabaseName);
            return database;
        }

        private IMongoCollection<FaceTecMongoSessionDto> getSessions(MongoConfig config)
        {
            var database = getDatabase(config);
            var sessions = database.GetCollection<FaceTecMongoSessionDto>("Session");
            return sessions;
        }

        public async Task<List<FaceTecMongoSessionIdentifierDto>> RemoteListSessionsAsync(FaceTecMongoMigrationConfig config, ObjectId? fromId = null, CancellationToken ct = default)
        {
            var sessions = getSessions(config);

            // fromId is exclusive, so passing the last Id of the previous page continues without
            // repeating it.
            var filter = fromId.HasValue
                ? Builders<FaceTecMongoSessionDto>.Filter.Gt(s => s.Id, fromId.Value)
                : Builders<FaceTecMongoSessionDto>.Filter.Empty;

            // A zero margin disables the age cutoff.
            if (config.SessionLoaderObjectIdSafetyMargin != TimeSpan.Zero)
            {
                // Query only for sessions older than the safety margin,
                // this way we avoid ObjectIds of sessions that are still progressing.
                var limitDate = _timeProvider.Now
                    - config.SessionLoaderObjectIdSafetyMargin;

                // Lt against the lowest id of that second drops every session created at or after
                // it.
                var lowestObjectId = GetLowestMongoObjectIdForDate(limitDate);

                filter = Builders<FaceTecMongoSessionDto>.Filter.And(
                    filter,
                    Builders<FaceTecMongoSessionDto>.Filter.Lt(s => s.Id, lowestObjectId));
            }

            // This is an inclusive upper bound. A malformed value makes ObjectId.Parse throw.
            if(!String.IsNullOrEmpty(config.SessionLoaderObjectIdLimit))
            {
                filter = Builders<FaceTecMongoSessionDto>.Filter.And(
                    filter,
                    Builders<FaceTecMongoSessionDto>.Filter.Lte(s => s.Id, ObjectId.Parse(config.SessionLoaderObjectIdLimit)));
            }

            // Ascending Id order makes the last record's Id the next fromId. An empty list means
            // nothing remains.
            var records = await sessions
                .Find(filter)
                .SortBy(s => s.Id)
                .Project(s => new FaceTecMongoSessionIdentifierDto
                {
                    Id = s.Id,
                    ExternalDatabaseRefId = s.ExternalDatabaseRefID,
                    CallDataPath = s.CallData.Path,
                    CallDataDate = s.CallData.Date,
                })
                .Limit(config.SessionLoaderBucketSize)
                .ToListAsync(ct);

            return records;
        }

        /// <summary>
        /// Returns null when no session has this id.
        /// </summary>
        public async Task<FaceTecMongoSessionDto> RemoteGetSessionAsync(MongoConfig config, ObjectId id, CancellationToken ct = default)
        {
            var sessions = getSessions(config);

            var record = await sessions
                .AsQueryable()
                .Where(s => s.Id == id)
                .FirstOrDefaultAsync(ct);

            return record;
        }
    }
}
