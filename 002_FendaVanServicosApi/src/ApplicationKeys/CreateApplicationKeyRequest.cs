/*
 * Request body for a new application key: Description is required, while ExpiresOn may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.ApplicationKeys
{
    public class CreateApplicationKeyRequest
    {
        [Required]
        public string Description { get; set; }
        public DateTimeOffset? ExpiresOn { get; set; }
    }
}
