using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Extension methods for the biometric services.
    /// </summary>
    public static class RestBioExtensions
    {
        /// <summary>
        /// Gets the complete result report of a biometric collection and report generation.
        /// </summary>
        /// <param name="bioService">This service instance.</param>
        /// <param name="sessionId">GUID of the biometric session.</param>
        /// <returns>The raw bytes of the generated report</returns>
        public static async Task<byte[]> GetResultReportAsync(
            this IRestBioService bioService,
            Guid sessionId,
            CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) is used only on opening; the copy below resumes on the
            // captured context.
            using (var reportStream = await bioService.OpenResultReportAsync(sessionId, cancellationToken).ConfigureAwait(false))
            using (var buffer = new MemoryStream()) {
                await reportStream.CopyToAsync(buffer);
                return buffer.ToArray();
            }
        }
    }
}
