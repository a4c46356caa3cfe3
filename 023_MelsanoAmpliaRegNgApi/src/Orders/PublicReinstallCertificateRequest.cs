/*
 * Public certificate reinstall request: the subject operation fields plus a required captcha.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicReinstallCertificateRequest: SubjectOperationRequest
    {
        [Required]
        public string Captcha { get; set; }
    }
}
