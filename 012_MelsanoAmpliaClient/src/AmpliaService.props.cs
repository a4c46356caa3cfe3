/*
 * Holds the state that AmpliaService shares across calls: the injected HttpClient, the options
 * factory, the lazily cached options and REST client, the minimum server version for the v4 issue
 * route, and the table of typed route segments. Options is read on first use of RestClient or any
 * option, so the factory runs once and everything built from it keeps those values.
 */
using Melsano.Amplia.Api;
using Melsano.RestClient;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Melsano.Amplia.Client
{
    internal partial class AmpliaService
    {
        /// <summary>
        /// Passed to HttpRestClient when that client is first built.
        /// </summary>
        protected readonly HttpClient HttpClient;
        /// <summary>
        /// Invoked only on the first access to Options.
        /// </summary>
        private readonly Func<AmpliaOptions> optionsAccessor;
        private AmpliaOptions _options;
        private HttpRestClient _restClient;

        /// <summary>
        /// Servers reporting a lower version get the v3 issue-procedure route, compared by
        /// System.Version rules.
        /// </summary>
        private static readonly Version startIssueProcedureV4SystemSupportedVersion = new Version("3.11.0");

        public AmpliaOptions Options
        {
            get
            {
                // CheckEnabled runs once on the first value. The result is cached, so later
                // results from the accessor are never seen.
                if (_options == null)
                    _options = optionsAccessor().CheckEnabled();
                return _options;
            }
        }
        public HttpRestClient RestClient
        {
            get
            {
                // The REST client is built lazily from the cached options, so the endpoint, key
                // and timeout are fixed at first use. The API key goes in X-Api-Key, the header the
                // site's engine authenticates API keys by (a bearer token goes to its OIDC scheme).
                if (_restClient == null)
                    _restClient = new HttpRestClient(new Uri(Options.Endpoint), this, authToken: Options.ApiKey, timeout: Options.GetTimeoutTimeSpan(), authTokenType: AuthTokenTypes.ApiKey, httpClient: HttpClient) { Culture = Options.GetCultureInfo() };
                return _restClient;
            }
        }
        /// <summary>
        /// Builds a new Uri from the cached endpoint on every access.
        /// </summary>
        public Uri EndpointUri => new Uri(Options.Endpoint);
        protected string ApiKey => Options.ApiKey;


        #region Typed routes

        /// <summary>
        /// Instance field that is not readonly. getTypedRouteSegment reads it, so a format with no
        /// entry here cannot use any typed route.
        /// </summary>
        protected Dictionary<CertificateFormats, string> TypedApiRoutes = new Dictionary<CertificateFormats, string>
        {
            { CertificateFormats.PkiBrazil, "pki-brazil" },
            { CertificateFormats.Ssl, "ssl" },
            { CertificateFormats.Daltalin, "daltalin" },
            { CertificateFormats.DaltalinCA, "daltalin-ca" },
            { CertificateFormats.Cie, "cie" },
            { CertificateFormats.Dalvanex, "dalvanex" },
            { CertificateFormats.Custom, "custom" },
            { CertificateFormats.PrivateID, "private-id" },
            { CertificateFormats.Cydetor, "cydetor" },
            { CertificateFormats.Ixnoto, "ixnoto" },
            { CertificateFormats.PkiParaguay, "pki-paraguay" },
            { CertificateFormats.BRLaboral, "br-laboral" },
            { CertificateFormats.PkiCaboVerde, "pki-cabo-verde" }
        };

        #endregion

    }
}
