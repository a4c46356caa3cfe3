using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Each failure is persisted by its three-letter code; keep codes unique and unchanged once
    /// used, and append new members with new values.
    /// </summary>
    public enum BioEnrollmentBatchEntryFailures
    {
        /// <summary>
        /// Failure: The subject identifier value could not be extracted from the provided file name, external id, or submitted content.
        /// </summary>
        [Code("SUB")]
        SubjectIdentifierExtractionFailed = 1,
        /// <summary>
        /// Failure: The entry path is too long.
        /// </summary>
        [Code("PTL")]
        PathTooLong = 2,
        /// <summary>
        /// Failure: The normalized subject identifier exceeds 255 characters.
        /// </summary>
        [Code("STL")]
        SubjectIdentifierTooLong = 3,
        /// <summary>
        /// Failure: The entry enrollment failed because of board errors.
        /// </summary>
        [Code("ENF")]
        EnrollmentFailed = 4,
        /// <summary>
        /// Failure: A newer entry with the same normalized subject identifier has been received.
        /// </summary>
        [Code("SBN")]
        SupersededByNewerEntry = 5,
        /// <summary>
        /// Failure: The entry file exceeds the per-entry size limit.
        /// </summary>
        [Code("FTL")]
        FileTooLarge = 6,
        /// <summary>
        /// Failure: The entry file content type was not recognized as a supported/accepted image format.
        /// </summary>
        [Code("UCT")]
        UnsupportedContentType = 7,
        /// <summary>
        /// Failure: The entry normalized subject identifier already has an existing enrolled user in the face database.
        /// </summary>
        [Code("SAL")]
        SubjectIdentifierAlreadyEnrolled = 8,
        /// <summary>
        /// Failure: The entry enrollment failed because of unknown errors.
        /// </summary>
        [Code("UNK")]
        UnknownError = 9,
        /// <summary>
        /// Failure: The entry kept failing with transient errors until its retries ran out.
        /// </summary>
        [Code("TRE")]
        TransientErrorRetriesExhausted = 10
    }
}
