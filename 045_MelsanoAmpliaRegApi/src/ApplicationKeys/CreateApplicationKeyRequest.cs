/*
 * Description is Required, while ExpiresOn is nullable, so a request may omit the expiry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaReg.Api.ApplicationKeys
{
    public class CreateApplicationKeyRequest
    {
        [Required]
        public string Description { get; set; }

        public DateTimeOffset? ExpiresOn { get; set; }
    }
}
