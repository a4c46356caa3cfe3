/*
 * Public revocation start request: the subject operation fields plus a required captcha.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicStartRevocationRequest: StartRevocationRequest
    {
        [Required]
        public string Captcha { get; set; }
    }
}
