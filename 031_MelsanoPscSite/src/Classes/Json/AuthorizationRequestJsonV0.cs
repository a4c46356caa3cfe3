/*
 * Records an OAuth authorization request together with details about the calling client,
 * serialized with Newtonsoft.Json. The request-based constructor parses the User-Agent header with
 * UAParser into browser, device and OS strings. It also records the remote IP address and copies
 * the OpenIddict request parameters. The parameterless constructor leaves the fields unset for
 * deserialization.
 */
using System;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using OpenIddict.Abstractions;
using UAParser;

namespace Melsano.Psc.Site.Classes.Json
{
    public class AuthorizationRequestJsonV0
    {
        /// <summary>
        /// Virtual so a subclass can give its own default version; here it keeps the enum's default
        /// value.
        /// </summary>
        public virtual AuthorizationRequestVersions Version { get; set; }

        public string UserAgentString { get; set; }

        public string UserAgentBrowser { get; set; }

        public string UserAgentDevice { get; set; }

        public string UserAgentOS { get; set; }

        public string RemoteIpAddress { get; set; }

        /// <summary>
        /// Defaults to the moment of construction; deserialization overwrites it when the JSON
        /// holds a value.
        /// </summary>
        public DateTimeOffset CreationDate { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// These names match the OAuth request parameters. Properties marked with
        /// NullValueHandling.Ignore are left out of the JSON when null, while the others are
        /// written even as null.
        /// </summary>
        [JsonProperty("response_type")]
        public string ResponseType { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("redirect_uri", NullValueHandling = NullValueHandling.Ignore)]
        public string RedirectUri { get; set; }

        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public string State { get; set; }

        [JsonProperty("lifetime", NullValueHandling = NullValueHandling.Ignore)]
        public int? Lifetime { get; set; }

        [JsonProperty("scope", NullValueHandling = NullValueHandling.Ignore)]
        public string Scope { get; set; }

        [JsonProperty("code_challenge")]
        public string CodeChallenge { get; set; }

        [JsonProperty("code_challenge_method")]
        public string CodeChallengeMethod { get; set; }

        [JsonProperty("login_hint", NullValueHandling = NullValueHandling.Ignore)]
        public string LoginHint { get; set; }

        public AuthorizationRequestJsonV0()
        {
        }

        public AuthorizationRequestJsonV0(HttpContext context, OpenIddictRequest request)
        {
            // A missing User-Agent header gives an empty string, which the parser still turns into
            // a result.
            var userAgentString = context.Request.Headers[HeaderNames.UserAgent].ToString();
            var userAgent = Parser.GetDefault().Parse(userAgentString);

            UserAgentString = userAgent.String;
            UserAgentBrowser = userAgent.UA.ToString();
            UserAgentDevice = userAgent.Device.ToString();
            UserAgentOS = userAgent.OS.ToString();

            // Stays null when the connection has no remote address.
            RemoteIpAddress = context.Connection.RemoteIpAddress?.ToString();

            ResponseType = request.ResponseType;
            ClientId = request.ClientId;
            RedirectUri = request.RedirectUri;
            State = request.State;
            // The custom lifetime parameter is converted to a nullable long and then narrowed to
            // int. An absent parameter gives null.
            Lifetime = (int?)(long?)request.GetParameter("lifetime");
            Scope = request.Scope;
            CodeChallenge = request.CodeChallenge;
            CodeChallengeMethod = request.CodeChallengeMethod;
            LoginHint = request.LoginHint;
        }
    }
}
