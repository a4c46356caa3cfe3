/*
 * Request whose only field, Captcha, is marked required for data annotations validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api 
{
    public class CaptchaTicketRequest
    {
        [Required]
        public string Captcha { get; set; }
    }
}
