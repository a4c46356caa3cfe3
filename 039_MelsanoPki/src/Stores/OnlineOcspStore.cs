namespace Melsano.Pki.Stores
{
    using System;


    /// <summary>
    /// A implementation of IOcspStore that uses the response's from a certificate's OCSP endpoint
    /// </summary>
    internal class OnlineOcspStore : IOcspStore
    {
        private static OnlineOcspStore instance;

        private OnlineOcspStore() { }

        /// <summary>
        /// Gets an instance of this class
        /// </summary>
        public static OnlineOcspStore Instance{
            // Lazy creation with no lock, the same as OnlineCrlStore.Instance.
            get { return instance ?? (instance = new OnlineOcspStore()); }
        }

        /// <summary>
        /// Gets an OCSP attempting to download it from a certificate's OCSP endpoint
        /// </summary>
        /// <param name="certificate">The certificate to be checked</param>
        /// <param name="expiringAfter">An OCSP expiring after the informed date will be considered not ideal</param>
        /// <returns>The OCSP, or null if it could not be obtained</returns>
        public Ocsp Get(Certificate certificate, DateTimeOffset expiringAfter)
        {
            if (certificate.OcspUri == null)
            {
                return null;
            }

            try
            {
                // Each failure in this block, including a non-success status or a response that is
                // too old, is turned into a logged warning and a null result.
                var ocspRequester = new OcspRequester(certificate.OcspUri);
                var response = ocspRequester.Request(certificate);
                if (!response.Success)
                {
                    throw new Exception($"OCSP responder returned status {response.Status} ({response.GetResponseStatusMessage()})");
                }

                var ocsp = response.GetOcsp();

                // The response is rejected when expiringAfter is later than ThisUpdate plus the
                // threshold. For example, with ThisUpdate at 12:00 and a 10 min threshold, an
                // expiringAfter of 12:11 rejects it.
                if (expiringAfter > ocsp.ThisUpdate + PkiConfig.OcspDateTimeThreshold)
                {
                    throw new Exception($"OCSP status ({ocsp.ThisUpdate}-{ocsp.NextUpdate}) considered too old");
                }

                return ocsp;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, $"Failed to get OCSP from {certificate.OcspUri}");
            }

            return null;
        }
    }
}
