/*
 * Shared fields for creating or updating an application. Name and email are limited to 200
 * characters and comments to 1024, all three required, with email format-checked; redirect URIs
 * are optional and IsPublic defaults to false.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.PscApplication
{

    public class PscApplicationBaseRequest
    {
        [Required]
        [MaxLength(200)]
        public string Name { get; set; }

        [Required]
        [MaxLength(1024)]
        public string Comments { get; set; }

        [Required]
        [EmailAddress]
        [MaxLength(200)]
        public string Email { get; set; }

        public List<Uri> RedirectURIs { get; set; }

        public bool IsPublic { get; set; }
    }
}
