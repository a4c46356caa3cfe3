using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// The change takes effect only after ConfirmSmsAuthNumberChangeRequest succeeds.
    /// </summary>
    public class StartSmsAuthNumberChangeRequest
    {
        /// <summary>
        /// The new SMS Authentication number. If not numeric, then authentication is considered to be disabled, and the field CertificateDownloadUrl in the Managed certificate will be populated.
        /// </summary>
        [Required]
        public string NewSmsAuthNumber { get; set; }

        /// <summary>
        /// Optional app hash used for automatic reading of the SMS code.
        /// </summary>
        public string AppHashString { get; set; }
    }
}
