using Melsano.TelreTo.Api.Signature;
using System;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// The result of an invocation to <c>ExtendArchivalSignatureAsync</c>.
    /// </summary>
    public class ExtendArchivalSignatureResult
    {
        private readonly ITelreToService service;
        private readonly Melsano.TelreTo.Api.Signature.ExtendArchivalSignatureResponse response;

        /// <summary>
        /// The service is stored so the returned file can later be downloaded through it.
        /// </summary>
        internal ExtendArchivalSignatureResult(
            ITelreToService service,
            Api.Signature.ExtendArchivalSignatureResponse response)
        {
            this.service = service;
            this.response = response;
        }

        /// <summary>
        /// Whether the Archive Timestamp chain was extended with a new archive timestamp.
        /// </summary>
        public bool Extended { get { return response.Extended; } }

        /// <summary>
        /// If a new archive timestamp has been applied, the extended signed file. Otherwise,
        /// <c>null</c>.
        /// </summary>
        public FileReference File {
            // Builds a new FileReference on each read; it is null when no new archive timestamp
            // was applied.
            get {
                if (response.File == null)
                {
                    return null;
                }
                return new FileReference(service, response.File);
            }
        }

        /// <summary>
        /// Information about the active timestamp before the call to
        /// <see cref="IArchivalSignatureExtender.ExtendArchivalSignatureAsync(Melsano.TelreTo.Api.FileReferenceModel, Api.Signature.ExtendArchivalSignatureOptions)"/>.
        /// </summary>
        public ArchiveTimestampInfo ActiveTimestampBefore { get { return response.ActiveTimestampBefore; } }

        /// <summary>
        /// Information about the active timestamp after the call to
        /// <see cref="IArchivalSignatureExtender.ExtendArchivalSignatureAsync(Melsano.TelreTo.Api.FileReferenceModel, Api.Signature.ExtendArchivalSignatureOptions)"/>.
        /// </summary>
        public ArchiveTimestampInfo ActiveTimestampAfter { get { return response.ActiveTimestampAfter; } }

        /// <summary>
        /// The number of days until the active timestamp becomes expired.
        /// </summary>
        public int DaysUntilExpiration { get { return response.DaysUntilExpiration; } }

        /// <summary>
        /// The date where, if a new archiving timestamp is applied, it will become expired.
        /// </summary>
        public DateTimeOffset RecommendedExtensionDate { get { return response.RecommendedExtensionDate; } }
    }
}
