/*
 * A background job that checks whether an unavailable timestamp requester has recovered. RunAsync
 * logs around runAsync and rethrows failures so Hangfire records them. runAsync loads the
 * requester, stops if it is already available, disabled or deleted, and otherwise sends a dummy
 * request. On success it marks the requester available and saves; on failure it schedules itself
 * again after RefreshInterval.
 */
using Hangfire;
using Melsano.Pki;
using NLog;
using System;
using System.Data.Entity;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.Jobs
{
    public class RefreshTimestampRequesterJob
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The delay before each repeated recovery check.
        /// </summary>
        public static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Takes one lock per requester id with a 1-second wait, so checks for the same requester
        /// never overlap while different requesters can run in parallel.
        /// </summary>
        [CustomDisableConcurrentExecution(timeoutInSeconds: 1, DistinguishByArguments = true)]
        public static async Task RunAsync(Guid requesterId, IJobCancellationToken ct)
        {
            var location = Util.GetCurrentLocation();
            try
            {
                logger.Trace("RefreshAvailableTimestampRequesters job started at {0}", location);
                await runAsync(requesterId, ct.ShutdownToken);
                logger.Trace("RefreshAvailableTimestampRequesters job finished at {0}", location);
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error while running RefreshAvailableTimestampRequesters job at {0}", location);
                throw;
            }
        }


        private static async Task runAsync(Guid requesterId, CancellationToken ct)
        {
            using (var dbContext = new ApplicationDbContext())
            {
                var requester = await dbContext.TimestampRequesters.FindAsync(requesterId);
                
                // The conditions are checked in this order, so an available requester is reported
                // as available even when it is also disabled or deleted.
                string abortMsg = null;
                if (requester.IsAvailable)
                    abortMsg = "detected as available";
                else if (!requester.IsEnabled)
                    abortMsg = "disabled";
                else if (requester.Deleted)
                    abortMsg = "deleted";
                if (abortMsg != null)
                {
                    logger.Info($"Aborting timestamp requester test for {requesterId} because it has been {abortMsg}");
                    return;
                }

                // valor de retorno indicado que o requester ta OK
                var recovered = false;

                // Any exception means the requester is still unavailable. Timestamp protocol
                // failures are logged as warnings with their RFC 3161 status and failure info, and
                // other exceptions are logged as errors.
                try
                {
                    requester.MakeDummyRequest();
                    recovered = true;
                }
                catch (TimestampRequestException tsEx)
                {
                    logger.Warn(tsEx, $"Timestamp requester {requesterId} is still unavailable (RFC3161 status: {tsEx.Status}, RFC3161 failure info: {tsEx.FailureInfo?.ToString() ?? "(null)"})");
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Error while calling timestamp requester {requesterId}");
                }

                // Exactly one outcome happens: the recovery is saved, or the next run is
                // scheduled. The chain of runs ends only when a run finds the requester recovered,
                // available, disabled or deleted.
                if (recovered)
                {
                    logger.Warn($"Timestamp requester {requesterId} has recovered");
                    requester.IsAvailable = true;
                    await dbContext.SaveChangesAsync();
                }
                else
                {
                    // adiciona mais um job pra ser executado
                    BackgroundJob.Schedule(() => RunAsync(requesterId, JobCancellationToken.Null), RefreshInterval);
                }
            }
            
        }
    }
}
