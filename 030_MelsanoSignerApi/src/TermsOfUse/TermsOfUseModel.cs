using System;

namespace Melsano.Signer.Api.TermsOfUse
{
    /// <summary>
    /// One terms-of-use version.
    /// </summary>
    public class TermsOfUseModel
    {
        public int VersionId { get; set; }

        /// <summary>
        /// Indicates if the current version is the latest one. If not, it means the user has changed the Terms of Use and the user needs to sign the latest version.
        /// </summary>
        public bool IsCurrentUsedVersion { get; set; }
        /// <summary>
        /// Ticket for downloading this version's file.
        /// </summary>
        public TicketModel DownloadTicket { get; set; }

        /// <summary>
        /// The date when the version was created.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; }
        /// <summary>
        /// Number of signatures recorded for this version.
        /// </summary>
        public int SignatureCount { get; set; }
        public string FileName { get; set; }
    }
}
