/*
 * Hangfire maintenance job that cleans the database and then blob storage. Each step catches its
 * own errors and clears the success flag, so a failed database cleanup still lets storage cleanup
 * run. A shutdown request seen after the first step skips the second. RunAsync also logs any error
 * from the run instead of rethrowing it.
 */
using Hangfire;
using Melsano.TelreTo.Api;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes {
    public static class Maintenance {

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        internal const string ClassId = "okMIxmbPMSYoGamSGCbcMn5dxCzzm4brLGYiGAmIBRlHHud5PWwyt1wcsADlqCiHufQiAMpFh3tLx9r6jlUUWRZX3Z7PBZyaie51pWSSAFvGmB/tas1lX1bT1BVwe+jmU1XjPxt9vc1j9/h9fCYd0MLu0pn7W7Y5eOA1oF/N79Mw6tpxODVxVWldB7jRwsY9xyKNK38i4M+eFx5eEhuAGxHZ0cvmyXINrfMfo6nlnf7y/jBkt0MS7LKIUPX1LdDAC1ZHlaDW4VFNh3HtMHVOKGhPtI5Pqn5vwC+qvte/AiPY+WB65YjijSYTkBDJDy966aBoAXPyJzPnYCwKgqpIVUKKgGYlf8vwf2L5Fb26diM8G36azJ0HRgMVxgvAeTS+3FwkyW3wGgauI6nr0WZx88x+kFYRpMFzv5Q/nS7f/WRkiObjoamc35FBEzw05rAW1XJeplCk0S1jYS2s+FWauNdhkC3rpjBsw422LIGt7MjEcJfFXbNbDGQtdZZmJp5av6VLkfkWX7Rv6WopZUWoZDdstNj6Vdy2Uh9AIB+L/hlCzORjR3maEWAKCrf+TwQpZOWBMz+w2PtMJjCGEPdaLlo7DncYtEu5UaOJ7qxjVykhjkYGZ50QktZ/vTy0Xbx54+p24bcvYgwVaU+4SEnQRfCm4/1EleqU1XEdu7HV2IFfKWWYMs3wi9hxDjC7lDl3HqKQMzi5UqrgF/N3TpGgAlSM9cHzLcr/tYyP0Ar35W7SnCNe3Dqpg+NDw6S3cojIXadzr41KZK1PCrMM6uzB6lfVnfgWIPEVCPzKplBWUev6/ISwbWECpWvHDERqt0lgDs094XI1tTGIUPLr/Xv7KP0Exoywty+wkPdwaSPMBP1eIDnQjWVj3Du3830ua3PRHAc5Mm/iOJ54vPqHUzsWyxS8nQpwTluSgtUr/BTJ4xvn2yTdwflLwzQ4XCSwt4j6UNT+yXkexVjlBPSQZBlLYDNkViumNeNrucxs7odcegmEUrxQ/UYz5bYWskuydtaAYdTGckt2mVZghvGIkre0+xfSZkMvvvIEkITnW98zktXeaibbeO//N19CYkUkyUx8CyVnHEfQiXHbxOw2RSvks27OVA110ntIcQ54e5v6ZmiNeIp3Prl4g/PbujaVYJOPc/INkbnsASX2ylB/uZhyrQB3Ok0OUFS4EcpQvs75eJeFynHjsOZQHXptMcoPjQoNjg7UiC5Z7Vfq2CTjwBEA1HL+S2b13whsjzKCTwkjY0p2m/Sgc5SI9ARsrkeKK5kZf4kRp3rZw8JNNXuI+sIceGCwn0xwIuOFSnz7PFTL3pO5yCJm9HDPP5YhqD5FXe23jmIaMeH81J4LyYhKDZ7ZCvuUF4hiE9ibsyg0MxDYvVULiA2In/rGlQlKkoRHj94m3dDriKPqsRTRwcwSq7i/TT+IFEodljjPSuYyHu9TOeiav+SjrNx6ClIGBGO61in950OBDUHjQg8B+NxwXvuSWcqhn6kZno+HA45MVQoW3tQAW9hSyf20Jxmh/5en5TYpE/5BfMBaZdBR5NmzvFxPpSSPsRg=";

        /// <summary>
        /// Cron expression: minute 0, hour 4, every day.
        /// </summary>
        public static readonly string Schedule = "0 4 * * *";

        /// <summary>
        /// Hangfire keeps this job from running twice at once, waiting at most 1 second for the
        /// lock.
        /// </summary>
        [DisableConcurrentExecution(1)]
        public async static Task RunAsync(IJobCancellationToken ct) {
            var location = Util.GetCurrentLocation();
            try {
                logger.Trace("Maintenance job started at {0}", location);

                // Only the shutdown token is passed on, so the steps stop when the server shuts
                // down.
                bool success = await runAsync(ct.ShutdownToken);

                logger.Trace("Maintenance job finished at {0} {1}", location, (success ? "successfully" : "with errors"));
            }
            catch (Exception ex) {
                logger.Error(ex, $"Error while running maintenance job at {location}");
            }
        }

        private async static Task<bool> runAsync(CancellationToken ct) {

            bool success = true;
            // One context is shared by both steps; storage cleanup receives it to consult the
            // database.
            using (var dbContext = new ApplicationDbContext()) {
                try {
                    await dbContext.CleanupAsync(ct);
                }
                catch (Exception ex) {
                    logger.Error(ex, $"Error while running database cleanup");
                    success = false;
                }

                // Returns the first step's result without touching storage when a shutdown was
                // requested during it.
                if (ct.IsCancellationRequested) { return success; }

                try {
                    // Storage cleanup runs only when a storage service is configured; otherwise
                    // success stays as the database step left it.
                    if (Global.Storage?.Service != null) {
                        await Global.Storage.CleanupAsync(dbContext, ct);
                    }
                }
                catch (Exception ex) {
                    logger.Error(ex, $"Error while running blob storage cleanup");
                    success = false;
                }
            }
            return success;
        }
    }
}
