/*
 * Payload to update an existing client, serialized in snake_case. Only client_id and email are
 * required, and the email must also pass EmailAddress; the secret, name, comments and redirect
 * URIs may be null.
 */
using Melsano.Psc.Api.PscApplication;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public class ClientMaintenanceData
    {
        /// <summary>
        /// Leaves every property null, to be filled afterwards.
        /// </summary>
        public ClientMaintenanceData()
        {

        }

        /// <summary>
        /// Takes the client id separately and copies secret, name, comments, redirect URIs and
        /// email from the update request. A null request throws NullReferenceException, and the URI
        /// list is the same List instance as the request's.
        /// </summary>
        public ClientMaintenanceData(string clientId, PscApplicationUpdateRequest request)
        {
            ClientId = clientId;
            ClientSecret = request.Secret;
            Name = request.Name;
            Comments = request.Comments;
            RedirectURIs = request.RedirectURIs;
            Email = request.Email;
        }

        [Required]
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("redirect_uris")]
        public List<Uri> RedirectURIs { get; set; }

        [Required]
        [EmailAddress]
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
