/*
 * Base for client creation payloads, serialized in snake_case such as redirect_uris. Name,
 * comments, redirect URIs and an EmailAddress-checked email are all required; Required checks the
 * list only for null, so an empty list passes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public abstract class BaseNewClientData
    {
        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [Required]
        [JsonProperty("comments")]
        public string Comments { get; set; }
        
        [Required]
        [JsonProperty("redirect_uris")]
        public List<Uri> RedirectURIs { get; set; }

        [Required]
        [EmailAddress]
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
