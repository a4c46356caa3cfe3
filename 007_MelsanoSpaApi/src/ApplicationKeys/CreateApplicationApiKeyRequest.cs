/*
 * Request body for creating an API key; Description is marked required, while ExpiresOn is
 * nullable and may be left out.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.ApplicationKeys
{
    public class CreateApplicationApiKeyRequest
    {
        [Required]
        public string Description { get; set; }

        public DateTimeOffset? ExpiresOn { get; set; }
    }
}
