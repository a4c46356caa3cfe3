/*
 * Request and response for creating an application key. The request requires a Description and may
 * leave ExpiresOn null. The response returns the key string alongside its ApplicationKeyModel.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.BStamper.Api.ApplicationKeys
{
    public class CreateApplicationKeyRequest
    {
        [Required]
        public string? Description { get; set; }
        public DateTimeOffset? ExpiresOn { get; set; }
    }

    public class CreateApplicationKeyResponse
    {
        public string? Key { get; set; }
        public ApplicationKeyModel? Info { get; set; }
    }
}
