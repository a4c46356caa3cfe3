using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Why a PEP file import failed. Superseded (5) marks an error that yields to one found
    /// earlier, so it says nothing about the file on its own.
    /// </summary>
    public enum PepImportFailures
    {
        /// <summary>
        /// Error reading CSV
        /// </summary>
        [Code("ERC")]
        ErrorReadingCsv = 1,
        /// <summary>
        /// Required field not found
        /// </summary>
        [Code("RFN")]
        RequiredFieldsNotFound = 2,
        /// <summary>
        /// No records found on the input file
        /// </summary>
        [Code("NRF")]
        NoRecordsFound = 3,
        /// <summary>
        /// A field exceeds it's maximum length
        /// </summary>
        [Code("FML")]
        FieldExceedsMaxLength = 4,
        /// <summary>
        /// Error superseded by another that was found earlier in the processing.
        /// </summary>
        [Code("SUP")]
        Superseded = 5,
        /// <summary>
        /// An Unexpected error
        /// </summary>
        [Code("UNE")]
        UnexpectedError = 6,
        // Members the site (006) uses.
        [Code("CI")] ConcurrentImport = 7,
        [Code("FS")] FileStructure = 8,
        [Code("FUE")] FileUnknownError = 9,
        [Code("IE")] InternalError = 10,
        [Code("NVR")] NoValidRows = 11,
        [Code("VEM")] ValueExceedsMaxLength = 12,
    }
}
