/*
 * Public online-issuance prepare request: the subject operation fields plus a required captcha.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicPrepareOnlineIssuanceRequest: SubjectOperationRequest
    {
        [Required]
        public string Captcha { get; set; }
    }
}
