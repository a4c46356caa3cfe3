namespace Melsano.Pki.Stores
{
    using System;
    using System.Diagnostics;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Melsano.Pki.Lapp;
    using System.Net;

    /// <summary>
    /// A thread that will perform preemptive CRL download attempts.
    /// </summary>
    internal class PreemptiveDownload
    {
        /// <summary>
        /// The time that the CRL thread was created
        /// </summary>
        private DateTimeOffset startTime;

        /// <summary>
        /// Specifies the URI of the CA whose CRLs is to be downloaded
        /// </summary>
        private Uri crlUri;

        /// <summary>
        /// Creatres a PreemptiveDownload instance
        /// </summary>
        /// <param name="uri">Specifies the URI of the CA whose CRLs is to be downloaded</param>

        public PreemptiveDownload(Uri uri)
        {
            crlUri = uri;
            startTime = PkiTimeProvider.Now;
        }

        /// <summary>
        /// Starts the preemtive download task.
        /// </summary>
        /// <returns>A task to be waited if necessary</returns>
        public Task StartPreemptiveDownload()
        {
            // StartNew with an async lambda returns a Task<Task>. It is unwrapped so the returned
            // task follows the loop, and the loop never ends on its own.
            return Task.Factory.StartNew(async () =>
            {
                await preemptiveDownloadWorkAsync();
            }, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
        }


        /// <summary>
        /// Does the CRL awaiting work of the execution loop.
        /// </summary>
        private async Task preemptiveDownloadWorkAsync()
        {

            // Ten seconds is the shortest wait between attempts, so a failing endpoint is retried
            // at most about every 10 s.
            var delay = TimeSpan.FromSeconds(10);
            var httpRequester = new WebClient();
            while (true)
            {

                byte[] encodedCrl = null;
                Logger.Trace("Starting Preemptive CRL Download from " + crlUri.AbsoluteUri);
                try
                {
                    encodedCrl = httpRequester.DownloadData(crlUri);
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "Failed to download CRL from " + crlUri.AbsoluteUri);
                }

                Crl crl;
                // This has the same fallback rule as OnlineCrlStore.getCrl. LAPP is asked when the
                // download fails or its CRL is not the latest one cached.
                if (!InternalUtil.TryDecodeCrl(encodedCrl, crlUri, out crl) || !LocalCrlCache.Instance.IsLatestCrl(crlUri, crl))
                {
                    try
                    {
                        encodedCrl = LappClient.Instance.DownloadLatestCrl(crlUri);
                    }
                    catch (Exception ex)
                    {
                        encodedCrl = null;
                        Logger.Warning(ex, "Failed to download CRL from LAPP service for issuer " + crlUri.AbsoluteUri);
                    }
                    // try to decode received bytes as CRL
                    Crl lappCrl;
                    if (InternalUtil.TryDecodeCrl(encodedCrl, crlUri, out lappCrl))
                    {
                        crl = lappCrl;
                        Logger.Trace($"Successfully downloaded CRL from LAPP service for issuer {crlUri}");
                    }
                }

                // log CRL info
                if (crl != null)
                {
                    try
                    {
                        Logger.Trace($"Successfully downloaded CRL#{crl.CrlNumber} ({crl.ThisUpdate} to {crl.NextUpdate }) from {crlUri.AbsoluteUri }");

                        // A CRL is cached only when its NextUpdate passes the current mark, which
                        // starts as the creation time. The mark then moves to that NextUpdate, so
                        // re-downloads of the same CRL are not cached again.
                        if (crl.NextUpdate > startTime)
                        {
                            LocalCrlCache.Instance.Set(crlUri, crl);
                            startTime = crl.NextUpdate;
                            Logger.Trace($"Downloaded CRL#{crl.CrlNumber} ({crl.ThisUpdate} to {crl.NextUpdate }) from {crlUri.AbsoluteUri } will be used if after NextUpdate");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "Failed to parse CRL from " + crlUri.AbsoluteUri);
                    }
                }

                // waits for next execution
                var waitTime = delay;
                if (startTime > PkiTimeProvider.Now)
                {
                    // The wait is 70% of the time left until the mark. For example, with 100 min
                    // to go the task sleeps 70 min, so it wakes before NextUpdate.
                    waitTime = TimeSpan.FromSeconds((startTime - PkiTimeProvider.Now).TotalSeconds * 0.7);
                }
                waitTime = waitTime > PkiConfig.PreemptiveDownloadMaxDelay ? PkiConfig.PreemptiveDownloadMaxDelay : waitTime;
                // The maximum is applied before the minimum, so the 10 s floor wins if the
                // configured maximum is set below it.
                waitTime = waitTime < delay ? delay : waitTime;
                Logger.Trace($"Preemptive CRL Download will be sleeping for {waitTime} before downloading from {crlUri.AbsoluteUri}");
                await Task.Delay(waitTime);
            }
        }
    }
}
