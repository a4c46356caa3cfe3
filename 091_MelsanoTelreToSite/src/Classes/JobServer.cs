using Hangfire;
using Hangfire.Dashboard;
using Microsoft.Owin.Builder;
using NLog;
using Owin;
using System.Threading;

namespace Melsano.TelreTo.Site.Classes {
    public static partial class JobServer {

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private static BackgroundJobServer jobServer;
        private static CancellationToken jobServerCancellationToken;

        /// <summary>
        /// Lets Start be requested before the OWIN pipeline is built; the server then starts during
        /// that setup.
        /// </summary>
        private static bool startRequested = false;

        /// <summary>
        /// Should be called instead of app.UseHangfireServer() during Startup.
        /// The server is only started here if a start was already requested; otherwise
        /// it is started later, once the database is ready.
        /// </summary>
        /// <param name="builder"></param>
        public static void UseHangfireServerWithManualStart(this IAppBuilder builder) {
            // Stored so the job server can stop with application shutdown.
            jobServerCancellationToken = builder.GetShutdownCancellationToken();
            if (startRequested) {
                Start();
            }
        }
    }
}
