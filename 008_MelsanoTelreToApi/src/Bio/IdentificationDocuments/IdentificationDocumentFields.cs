using System;

namespace Melsano.TelreTo.Api.Bio.IdentificationDocuments
{
    /// <summary>
    /// Fields read from an identification document; any may be null when unread.
    /// </summary>
    public class IdentificationDocumentFields
    {
        public string DocumentCountry { get; set; }
        public string DocumentType { get; set; }
        /// <summary>
        /// The kind of document, as the site reads it from DocumentType; null when not known.
        /// </summary>
        public IdentificationDocumentTypes? Type { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Separate from IdNumber and IdNumber2, so each number keeps its own field.
        /// </summary>
        public string Cpf { get; set; }
        public string IdNumber { get; set; }
        public string IdNumber2 { get; set; }
        /// <summary>
        /// Dates are nullable; a missing date stays null rather than becoming the default
        /// DateTimeOffset.
        /// </summary>
        public DateTimeOffset? DateOfBirth { get; set; }
        public DateTimeOffset? DateOfIssue { get; set; }
        public DateTimeOffset? DateOfExpiration { get; set; }
    }
}
