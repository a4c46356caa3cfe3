using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec
{
    /// <summary>
    /// Rejects a scan whose hash is already known, first from the in-memory cache and then from the
    /// database.
    /// </summary>
    public class FaceTecReplayCheckService
    {
        private readonly IMemoryCache replayCache;
        /// <summary>
        /// Within this window a repeated scan gets the same attempt id straight from the cache
        /// without reaching the database.
        /// </summary>
        private readonly TimeSpan replayCacheExpiration = TimeSpan.FromMinutes(5); // we accept a FaceScan to return a cached Hash or existing Attempt in order to retry

        public FaceTecReplayCheckService(IMemoryCache replayCache)
        {
            this.replayCache = replayCache;
        }

        /// <summary>
        /// Verify if this faceScan is being replayed (also works for trainingProcessors).
        /// Will fetch the replayCache, if does not find on it is will try and fetch the db.
        /// </summary>
        /// <param name="faceScan"></param>
        /// <param name="repository"></param>
        /// <returns></returns>
        public async Task<byte[]> CheckFaceScanReplayAsync(byte[] faceScan, FaceTecRepository repository)
        {
            // The database finder receives the hash, not the raw scan, so stored attempts must be
            // keyed by the same hash.
            return await checkReplayAsync(faceScan, repository.FindFaceScanAttemptAsync);
        }

        /// <summary>
        /// Verify if this idScan is being replayed
        /// Will fetch the replayCache, if does not find on it is will try and fetch the db.
        /// </summary>
        /// <param name="idScan"></param>
        /// <param name="repository"></param>
        /// <returns></returns>
        public async Task<byte[]> CheckIdScanReplayAsync(byte[] idScan, FaceTecRepository repository)
        {
            return await checkReplayAsync(idScan, repository.FindIdScanAttemptAsync);
        }

        /// <summary>
        /// Hash FaceTec data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] HashFaceTecData(byte[] data)
        {
            return Util.CreateFaceTecHashser().ComputeHash(data);
        }

        /// <summary>
        /// Hash base64-encoded FaceTec data
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static byte[] HashFaceTecData(string base64)
        {
            // Throws FormatException when the input is not valid base64.
            return HashFaceTecData(Convert.FromBase64String(base64));
        }

        #region Private methods

        /// <summary>
        /// Checks if the faceScan or idScan has been replayed. This method is agnostic to the input (faceScan or idScan).
        /// </summary>
        /// <param name="input"></param>
        /// <param name="dbFinder"></param>
        /// <returns></returns>
        /// <exception cref="FaceTecAttemptReplayException"></exception>
        private async Task<byte[]> checkReplayAsync(byte[] input, Func<byte[], Task<Entities.FaceTecAttempt>> dbFinder)
        {
            var hash = HashFaceTecData(input);
            // The hash bytes are turned into base64 so they can serve as a string cache key; face
            // and id scans share this key space.
            var cacheKey = Convert.ToBase64String(hash);

            // A miss in the cache falls back to the database; Guid.Empty marks "not seen before".
            if (!replayCache.TryGetValue(cacheKey, out Guid retryAttemptId))
            {
                var attemptOrNull = await dbFinder(hash);
                retryAttemptId = attemptOrNull?.Id ?? Guid.Empty;
            }

            if (retryAttemptId != Guid.Empty)
            {
                // If it is on the cache or on the database, it is because it has already been processed (it's a replay)
                replayCache.Set(cacheKey, retryAttemptId, this.replayCacheExpiration);

                // Add attempt id to error message to use it in the Attempt Retry flow, where we won't check again on invalid liveness
                throw new FaceTecAttemptReplayException(retryAttemptId);
            }

            // Only a scan never seen before gets here; its hash is returned for the caller to
            // store with the new attempt.
            return hash;
        }

        #endregion

    }
}
