/*
 * Adds the authorizing user and certificate IDs to the recorded request and makes V1 the default
 * version. One constructor reuses the base OpenIddict mapping and attaches a certificate. The
 * other builds the record from direct authorization data and a user, and fills the client fields
 * itself.
 */
using System;
using Melsano.Psc.Api;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using UAParser;

namespace Melsano.Psc.Site.Classes.Json
{
    public class AuthorizationRequestJsonV1 : AuthorizationRequestJsonV0
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? AuthorizingUserId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Guid? CertificateId { get; set; }

        /// <summary>
        /// The override's initializer runs on every V1 construction, so Version starts as V1
        /// whichever constructor is used.
        /// </summary>
        public override AuthorizationRequestVersions Version { get; set; } = AuthorizationRequestVersions.V1;

        public AuthorizationRequestJsonV1()
        {
        }

        public AuthorizationRequestJsonV1(
            HttpContext context,
            OpenIddict.Abstractions.OpenIddictRequest request,
            Guid? certificateId = null
        ) : base(context, request)
        {
            CertificateId = certificateId;
        }

        /// <summary>
        /// Implicitly calls the parameterless base constructor, so the user-agent and IP parsing is
        /// repeated here. Fields that the direct data lacks, such as RedirectUri, State and the
        /// code challenge, stay null.
        /// </summary>
        public AuthorizationRequestJsonV1(
            HttpContext context,
            Api.AuthorizationRequest.DirectAuthorizationRequestData data,
            Entities.User authorizingUser
        )
        {
            var userAgentString = context.Request.Headers[HeaderNames.UserAgent].ToString();
            var userAgent = Parser.GetDefault().Parse(userAgentString);

            UserAgentString = userAgent.String;
            UserAgentBrowser = userAgent.UA.ToString();
            UserAgentDevice = userAgent.Device.ToString();
            UserAgentOS = userAgent.OS.ToString();

            RemoteIpAddress = context.Connection.RemoteIpAddress?.ToString();

            // A fixed value stands in place of an OpenIddict response type for requests built from
            // direct data.
            ResponseType = "direct";
            ClientId = data.ClientId;
            Lifetime = data.Lifetime;
            Scope = data.Scope;
            CertificateId = data.CertificateId;
            AuthorizingUserId = authorizingUser.Id;
        }
    }
}
