using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.WebSignatures
{
    /// <summary>
    /// IWebSignatureService.StartSignature Request Data
    /// </summary>
    public class StartWebSignatureRequest : StartSignatureRequest
    {
        /// <summary>
        /// The file to be signed
        /// </summary>
        [Required]
        public UploadModel File { get; set; }

        /// <summary>
        /// If true, keeps the file and its signature in the system. Otherwise, the WebSignatureService will only output the signed file, discarding the original file 
        /// </summary>
        public bool Store { get; set; }

        /// <summary>
        /// If Store == true and a user context exists, a notification email will also be sent.
        /// </summary>
        public bool SendEmail { get; set; }
    }
}
